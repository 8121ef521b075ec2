/*
 * Defines short-lived player input commands. Each concrete command's static Create gets an
 * instance from Mem.New, stamps it with the current frame and fills its payload; Release passes it
 * to Mem.DelV. Consumers read cmdType to know which subclass they hold and isValid to drop
 * commands that waited too long.
 */
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public abstract class BaseCmd
    {
        private int _issueFrame;

        public abstract ECmd cmdType { get; }

        protected BaseCmd() {}

        public virtual bool isValid
        {
            // Valid for five frames counting the issue frame: a command issued at frame 100 is
            // valid through 104 and invalid from 105.
            get { return Time.frameCount - _issueFrame < 5; }
        }

        protected void ResetIssueFrame()
        {
            _issueFrame = Time.frameCount;
        }

        public void Release()
        {
            Mem.DelV(this);
        }
    }

    public class CmdMove: BaseCmd
    {
        private Vector2 _delta;

        public CmdMove() {}

        public Vector2 delta
        {
            get { return _delta; }
        }

        public override ECmd cmdType
        {
            get { return ECmd.Move; }
        }

        public static CmdMove Create(Vector2 delta)
        {
            // Every field is assigned here rather than in a constructor, since the instance is
            // obtained through Mem.New.
            var instance = Mem.New<CmdMove>();
            instance.ResetIssueFrame();
            instance._delta = delta;

            return instance;
        }
    }

    public class CmdExtraForce: BaseCmd
    {
        private Vector2 _delta;

        public CmdExtraForce()
        {}

        public Vector2 delta
        {
            get { return _delta; }
        }

        public override ECmd cmdType
        {
            get { return ECmd.ExtraForce; }
        }

        public static CmdExtraForce Create(Vector2 delta)
        {
            var instance = Mem.New<CmdExtraForce>();
            instance.ResetIssueFrame();
            instance._delta = delta;

            return instance;
        }
    }

    public class CmdEvade: BaseCmd
    {
        public Vector2 _dir;

        public CmdEvade() { }

        public Vector2 dir
        {
            get { return _dir; }
        }

        public override ECmd cmdType
        {
            get { return ECmd.Evade; }
        }

        public static CmdEvade Create(Vector2 dir)
        {
            var instance = Mem.New<CmdEvade>();
            instance.ResetIssueFrame();
            instance._dir = dir;

            return instance;
        }
    }

    public class CmdAttack: BaseCmd
    {
        public Vector2 _dir;

        public CmdAttack() { }

        public Vector2 dir
        {
            get { return _dir; }
        }

        public override ECmd cmdType
        {
            get { return ECmd.Attack; }
        }

        public static CmdAttack Create(Vector2 dir)
        {
            var instance = Mem.New<CmdAttack>();
            instance.ResetIssueFrame();
            instance._dir = dir;

            return instance;
        }
    }

    public class CmdTransform: BaseCmd
    {
        public CmdTransform() { }

        public override ECmd cmdType
        {
            get { return ECmd.Transform; }
        }
        public static CmdTransform Create()
        {
            var instance = Mem.New<CmdTransform>();
            instance.ResetIssueFrame();

            return instance;
        }
    }
}
