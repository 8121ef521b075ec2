/******************************************************************
  CR = CoroutineRunner

  Usage:
    1) create a CR-container: var crCont = new CRCont()
    2) start-job: crCont.Start(SomeJobCoroutine())
    3) run per update tick: crCont.Execute()
*******************************************************************/


using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OBDEZA;


// job yielder
public class Yielder
{
    public enum TYPE
    {
        WAIT_FRAME,
        WAIT_JOB_DONE,
        WAIT_EVT,
    }
    public TYPE m_type;

    public Yielder(TYPE t)
    {
        m_type = t;
    }
}


public class WaitForFrame: Yielder
{
    public int m_frameToWait;

    public WaitForFrame(int frameToWait)
        : base(Yielder.TYPE.WAIT_FRAME)
    {
        m_frameToWait = frameToWait;
    }
}


public class WaitJob: Yielder
{
    public IEnumerator m_work;   // the job waiting for to complete

    public WaitJob(IEnumerator task)
        : base(Yielder.TYPE.WAIT_JOB_DONE)
    {
        m_work = task;
    }
}


public class WaitEvt: Yielder
{
    public string m_evtname;
    public EventSet m_Eventset;

    public WaitEvt(EventSet s, string name)
        : base(Yielder.TYPE.WAIT_EVT)
    {
        m_Eventset = s;
        m_evtname = name;
    }
}


////////////////////////////////////////////

public class FrameTask :IComparable<FrameTask>
{
    /// <summary>
    /// Compared as an absolute Time.frameCount; the set keeps tasks sorted by this value.
    /// </summary>
    public int m_frameCnt;  // at which frame to execute (ascending order)
    public IEnumerator m_task;

    private int m_uid;

    public FrameTask()
    {
        m_uid = (int)UID.Get(UID.Q.CR);
    }

    /// <summary>
    /// Ties on frame are broken by uid, so tasks due in the same frame stay distinct and ordered by
    /// creation.
    /// </summary>
    public int CompareTo(FrameTask other)
    {
        int score;
        if ((score=m_frameCnt - other.m_frameCnt) == 0)
            return m_uid - other.m_uid;
        return score;
    }
}


public class CRCont
{
    // job type information
    class WaitEvtInfo
    {
        public EventSet m_Set;
        public SubscribeSlot m_Slot;
        public WaitEvtInfo(EventSet s, SubscribeSlot slot)
        {
            m_Set = s;
            m_Slot = slot;
        }
    }

    private SkipList<FrameTask> m_frameTasks;

    // running queue
    private List<IEnumerator> m_RunningJobs = new List<IEnumerator>();

    // to-wait-exec coroutine
    private Dictionary<IEnumerator, IEnumerator> m_waitExecs = new Dictionary<IEnumerator, IEnumerator>();

    // job waiting evt
    private Dictionary<IEnumerator, WaitEvtInfo> m_waitEvtInfos = new Dictionary<IEnumerator, WaitEvtInfo>();


    // temp container
    private List<IEnumerator> m_toAddTasks = new List<IEnumerator>();
    private List<IEnumerator> m_toDelTasks = new List<IEnumerator>();


    public CRCont()
    {
        m_frameTasks = SkipList<FrameTask>.Acquire();
    }


    /// <summary>
    /// Execution APIs
    /// </summary>
    public WaitJob Start(IEnumerator work)
    {
        // The first step runs right away, inside Start. A coroutine that finishes on this step is
        // still queued and gets a MoveNext that returns false on the next Execute.
        work.MoveNext();
        m_toAddTasks.Add(work);

        var wj = new WaitJob(work);
        // If the first yield is a Yielder, the job is put in a wait structure and also marked for
        // deletion. The pending add still queues it, so it sits in the running list once until the
        // next Execute's delete pass.
        _CheckJobReturn(work);

        return wj;
    }


    public void Clear()
    {
        m_RunningJobs.Clear();
        m_frameTasks.Clear();
        m_waitExecs.Clear();

        m_toAddTasks.Clear();

        // Evt clearing
        foreach (var kvp in m_waitEvtInfos)
        {
            var tuple = kvp.Value;
            tuple.m_Set.UnsubscribeEvent(tuple.m_Slot);
        }

        // clear
        m_waitEvtInfos.Clear();
    }


    /// <summary>
    /// First moves the frame tasks that are due into the running queue,
    /// then runs every running task one step. Tasks that become runnable
    /// during this step are appended to the end of the running queue
    /// after all running tasks have executed MoveNext once.
    /// </summary>
    public void Execute()
    {
        // The skip list is sorted by due frame, so the scan stops at the first task not yet due.
        var toExecFrameTasks = new List<FrameTask>();

        foreach (var frameTask in m_frameTasks)
        {
            if (frameTask.m_frameCnt > Time.frameCount)
                break;

            // to-add to rq
            var task = frameTask.m_task;
            m_RunningJobs.Add(task);
            // to-remove this task
            toExecFrameTasks.Add(frameTask);
        }

        // pop run-ful coroutines
        foreach (var frameTask in toExecFrameTasks)
        {
            // Removal is deferred because the list cannot be changed while it is being enumerated.
            m_frameTasks.Remove(frameTask);
        }


        // execute each status one step
        foreach (var rj in m_RunningJobs)
        {
            bool hasNext = rj.MoveNext();
            if (hasNext)
            {
                // A yielded Yielder moves the job out of the running queue into a frame, job or
                // event wait.
                _CheckJobReturn(rj);
            }
            else
            {
                // this task has completed, its wait coroutine should be running
                //
                // NOTE: we cannot remove from m_RunningJobs directly in foreach
                m_toDelTasks.Add(rj);

                // does any task wait for this task to exec?
                if (m_waitExecs.ContainsKey(rj))
                {
                    // queue wait exec to be add
                    var waitExec = m_waitExecs[rj];
                    // The waiter resumes on the next Execute, not this one.
                    m_toAddTasks.Add(waitExec);
                    m_waitExecs.Remove(rj);
                }
            }
        }


        // apply TO_ADD changes
        _ApplyToAddTasks();

        // apply TO_DEL changes
        _ApplyToDelTasks();


        // clear tmp
        m_toAddTasks.Clear();
        m_toDelTasks.Clear();
    }


    /// <summary>
    /// Internal Misc Operations
    /// </summary>
    private void _CheckJobReturn(IEnumerator task)
    {
        var yieldInst = task.Current as Yielder;
        if (yieldInst == null)
            return;
        
        switch(yieldInst.m_type)
        {
            /////////////////////////////////////
            // wait for frame wait
            ////////////////////////////////////
            case Yielder.TYPE.WAIT_FRAME:
            {
                var wff = (WaitForFrame)yieldInst;
                FrameTask fw = new FrameTask();
                // Example: WaitForFrame(2) yielded on frame 10 resumes on the first Execute with
                // frameCount at or above 12.
                fw.m_frameCnt = wff.m_frameToWait + Time.frameCount;
                fw.m_task = task;
                m_frameTasks.Add(fw);

                // NOTE: DO NOT add to to-wait exec queue
                m_toDelTasks.Add(task);

                break;
            }


            /////////////////////////////////////
            // wait for jobs to complete
            ////////////////////////////////////
            case Yielder.TYPE.WAIT_JOB_DONE:
            {
                var wj = (WaitJob)yieldInst;
                // register task is waiting for another coroutine to exec
                m_waitExecs.Add(wj.m_work, task);
                m_toDelTasks.Add(task);

                break;
            }


            /////////////////////////////////////
            // wait for events
            ////////////////////////////////////
            case Yielder.TYPE.WAIT_EVT:
            {
                var wc = (WaitEvt)yieldInst;
                EventSet set = wc.m_Eventset;
                string evtname = wc.m_evtname;

                // add to waiting TASK to be added delegate to EventSet
                SubscribeSlot slot = set.SubscribeEvent(evtname, (evtarg) =>
                {
                    // don't add to run queue directly, don't add to run queue more than once
                    m_toAddTasks.Add(task);
                    // The subscription removes itself by returning KILLME, and the info entry is
                    // dropped so Clear does not unsubscribe it again.
                    m_waitEvtInfos.Remove(task);

                    // callback param
                    return SubscribeSlot.RES.KILLME;
                });
                m_waitEvtInfos.Add(task, new WaitEvtInfo(set, slot));

                // NOTE: DO NOT add to to-wait exec queue
                m_toDelTasks.Add(task);

                break;
            }
        } // switch
    } // CheckJobReturn

    private void _ApplyToDelTasks()
    {
        foreach (var t in m_toDelTasks)
        {
            m_RunningJobs.Remove(t);
        }
    }


    private void _ApplyToAddTasks()
    {
        foreach (var t in m_toAddTasks)
        {
            m_RunningJobs.Add(t);
        }
    }

}//CRCont
