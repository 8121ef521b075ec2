/*
 * Runs enemy agents, the spawner and the prefab pools, either inside the "Level" scene or on bare
 * prefabs, steering time with Game.Run and Game.RunUntil. Enemies are counted by their "Enemy"
 * tag, despawns are heard through EvtDespawnEnemy on the global event set, and pooled instances
 * are compared by identity to show they come back reused. Contacts that physics would report are
 * fed by hand through EngineLoop.TriggerStay and EngineLoop.Collide.
 */
using OBDEZA;
using OBDEZA.MathKnight;
using OBDEZA.Scene;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EnemyTests : EngineTest
{
    class SpawnProbe : MonoBehaviour
    {
        /// <summary>
        /// Counts OnSpawn messages, one for each time the pool hands the instance out, reuse
        /// included.
        /// </summary>
        public int spawns;
        void OnSpawn() { ++spawns; }
    }

    // the host's trigger contacts, reported with each physics step
    class Contacts : MonoBehaviour
    {
        public SpawnPoint[] points;
        public Collider body;
        /// <summary>
        /// Reports from FixedUpdate, so the points see the body only on frames that run a physics
        /// step.
        /// </summary>
        void FixedUpdate() { foreach (var pt in points) EngineLoop.TriggerStay(pt.GetComponent<Collider>(), body); }
    }

    /// <summary>
    /// Returns the SpawnCtrl of the first untagged object that has one, after one frame, or null
    /// when none is found.
    /// </summary>
    static SpawnCtrl LoadLevel()
    {
        Game.AddScenes();
        SceneManager.LoadScene("Level");
        Frames(1);
        foreach (var go in GameObject.FindGameObjectsWithTag("Untagged"))
            if (go.GetComponent<SpawnCtrl>() != null) return go.GetComponent<SpawnCtrl>();
        return null;
    }

    /// <summary>
    /// FindGameObjectsWithTag returns only active objects, so despawned, deactivated enemies drop
    /// out of this count.
    /// </summary>
    static int Alive() { return GameObject.FindGameObjectsWithTag("Enemy").Length; }

    [Fact]
    public void MobMovesIsStunnedWhenHitAndExplodesOnDeath()
    {
        // Seeds the random choices so the agent's movement is the same on every run.
        Random.InitState(1);
        LoadLevel();
        BaseAgent gone = null;
        // KILLME drops the handler after the first despawn it hears, leaving gone set to that
        // agent.
        GlobalEventSet.Instance.SubscribeEvent("EvtDespawnEnemy", e => { gone = ((EvtDespawnEnemy)e).agent; return SubscribeSlot.RES.KILLME; });
        Frames(1);
        var agent = GameObject.FindGameObjectWithTag("Enemy").GetComponent<BaseAgent>();
        var start = agent.Tr.position;
        Game.Run(2f);
        Assert.True(Vector3.Distance(start, agent.Tr.position) > 0.5f);

        // held back while its path runs on, it catches up a fifth faster than its speed
        var rb = agent.GetComponent<Rigidbody>();
        var nav = agent.GetComponent<NavMeshAgent>();
        agent.basicData.BackSpeed = agent.basicData.FwdSpeed;
        // Waits until the path is moving and its destination is over 2 away, so that holding the
        // body still lets the path run on ahead of it.
        Assert.True(Game.RunUntil(() => nav.velocity != Vector3.zero && Vector3.Distance(nav.destination, rb.position) > 2f));
        // While kinematic for five frames the body stays put and the path goes on.
        rb.isKinematic = true;
        Frames(5);
        rb.isKinematic = false;
        float top = 0f;
        // The predicate always returns false, so the whole 0.5 seconds run while the peak
        // horizontal speed is taken; vertical speed is left out.
        Game.RunUntil(() => { top = System.Math.Max(top, new Vector3(rb.velocity.x, 0f, rb.velocity.z).magnitude); return false; }, 0.5f);
        // At least 1 shows it moved to catch up; at most 1.2 times FwdSpeed, with 0.01 of slack.
        Assert.InRange(top, 1f, agent.basicData.FwdSpeed * 1.2f + 0.01f);

        // stunned for its stun time, wherever the hit finds it, then acting again
        agent._beHitStunnedTime = 1.2f;
        agent._isBeHit = true;
        float hitAt = Time.time;
        Assert.True(Game.RunUntil(() => !agent._isBeHit, 20f));
        Assert.InRange(Time.time - hitAt, 1.2f, 1.3f);
        Assert.Empty(errors);

        agent.Die();
        // Within 0.1 s the despawn event names this same agent, the object is inactive, the
        // explosion sound is logged and loot appears 3 above the agent's y.
        Assert.True(Game.RunUntil(() => gone != null, 0.1f));
        Assert.Same(agent, gone);
        Assert.False(agent.gameObject.activeSelf);
        Assert.True(Logged("PlaySound: Explode"));
        var loot = GameObject.FindGameObjectWithTag("Loot");
        Assert.Equal(agent.Tr.position.y + 3f, loot.transform.position.y, 3);
    }

    [Fact]
    public void DestinationsKeepToTheirSideOfThePlayer()
    {
        LoadLevel();
        Frames(1);
        var agent = GameObject.FindGameObjectWithTag("Enemy").GetComponent<BaseAgent>();
        var nav = agent.GetComponent<NavMeshAgent>();
        var player = PlayerCtrl.instance.Tr.position;
        var self = agent.Tr.position;
        // No frames run inside this loop, so every pick is measured from the same agent and player
        // positions.
        for (int i = 0; i < 20; ++i)
        {
            Assert.True(agent.SelectDestNearerPlayer(3f, 5));
            // Nearer picks are closer to the player than the agent is and within 45 degrees of the
            // line from the player to the agent; away picks are farther; post picks lie within 2
            // of the agent.
            Assert.True((nav.destination - player).sqrMagnitude < (self - player).sqrMagnitude);
            Assert.True(Vector3.Angle(self - player, nav.destination - player) < 45f);
            Assert.True(agent.SelectDestAwayFromPlayer(3f, 5));
            Assert.True((nav.destination - player).sqrMagnitude > (self - player).sqrMagnitude);
            Assert.True(agent.SelectDestNearPost(2f));
            Assert.InRange(Vector3.Distance(nav.destination, self), 0f, 2f);
        }
        var before = nav.destination;
        // With 0 tries nothing is picked: the call returns false and the destination stays as it
        // was.
        Assert.False(agent.SelectDestNearerPlayer(3f, 0));
        Assert.Equal(before, nav.destination);
    }

    [Fact]
    public void SpawnerKeepsTheAliveCountAtItsCappedTarget()
    {
        var sc = LoadLevel();
        sc._maxAliveAgents = 2;
        // A target of 5 is capped at _maxAliveAgents, 2.
        sc.SetTargetAgent(5);
        Assert.Equal(2, sc._targetAliveAgents);
        Game.Run(0.5f);
        Assert.Equal(2, sc._aliveAgents);
        Assert.Equal(2, Alive());

        int despawned = 0;
        // DONE keeps this handler, so it counts every despawn from here on; exactly one is
        // expected.
        GlobalEventSet.Instance.SubscribeEvent("EvtDespawnEnemy", e => { ++despawned; return SubscribeSlot.RES.DONE; });
        // killed by an attack: it explodes after its stun
        var agent = GameObject.FindGameObjectWithTag("Enemy").GetComponent<BaseAgent>();
        // HP 1, so the single hit below kills it.
        agent.basicData.HP = 1f;
        Game.Press("Attack");
        Assert.True(Game.RunUntil(() => PlayerCtrl.instance.curState == EPlayerState.Attack, 0.1f));
        // Hits the agent's BoxCollider with the player's collider at the agent's position, once
        // the player is in its Attack state.
        EngineLoop.Collide(PlayerCtrl.instance.GetComponent<Collider>(), agent.GetComponent<BoxCollider>(), agent.Tr.position);
        // The alive count drops once the stun time has passed, then the spawner fills back up to 2
        // within a second.
        Assert.True(Game.RunUntil(() => sc._aliveAgents == 1, agent._beHitStunnedTime + 0.1f));
        Assert.True(Game.RunUntil(() => Alive() == 2, 1f));
        // the instance taken again from the pool comes back alive and not stunned
        Assert.True(agent.gameObject.activeSelf);
        Assert.False(agent._isBeHit);
        Game.Run(1f);
        // HP is back to 2, not the 1 set before the kill, so the reused instance starts from fresh
        // data.
        Assert.Equal(2f, agent.basicData.HP);
        Assert.Equal(1, despawned);
        Assert.Equal(2, sc._aliveAgents);
    }

    [Fact]
    public void BusySpawnPointsAreSkipped()
    {
        var sc = LoadLevel();
        // Target 0 while the points get their trigger colliders, so nothing spawns before they are
        // reported busy.
        sc.SetTargetAgent(0);
        var points = sc.GetComponentsInChildren<SpawnPoint>();
        var body = PlayerCtrl.instance.GetComponent<Collider>();
        foreach (var pt in points) pt.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        for (int i = 0; i < 20; ++i)
        {
            foreach (var pt in points) EngineLoop.TriggerStay(pt.GetComponent<Collider>(), body);
            Frames(1);
            // a point reads its contacts of the frame before
            if (i == 1) sc.SetTargetAgent(1);
        }
        // Every point is reported busy each frame, so no enemy spawns despite the target of 1;
        // three frames without contacts are enough for one.
        Assert.Equal(0, Alive());
        Frames(3);
        Assert.Equal(1, Alive());

        // with a physics step every other frame a point stays busy in between
        Time.fixedDeltaTime = 0.04f;
        // Contacts now come only from physics steps; after the target rises to 2, ten frames still
        // leave just the one enemy alive.
        var contacts = new GameObject("contacts").AddComponent<Contacts>();
        contacts.points = points;
        contacts.body = body;
        Frames(4);
        sc._maxAliveAgents = 2;
        sc.SetTargetAgent(2);
        Frames(10);
        Assert.Equal(1, Alive());
    }

    [Fact]
    public void PoolsSpawnDespawnAndReuse()
    {
        NonBehaviourSingleton<PoolMgr>.Create();
        var prefab = Game.Prefab("thing");
        prefab.AddComponent<SpawnProbe>();
        prefab.AddComponent<SR_Despawn>();

        // A yaw of 90 turns forward to right.
        var a = PrefabPool.SpawnPrefab(prefab, SpawnData.Create(Vector3.one, Quaternion.Euler(0f, 90f, 0f)));
        Assert.True(a.activeSelf);
        Assert.Equal(1, a.GetComponent<SpawnProbe>().spawns);
        Assert.True(a.transform.position == Vector3.one);
        Assert.True(a.transform.forward == Vector3.right);

        // DespawnPrefab deactivates the instance, and the next spawn of the same prefab returns it
        // and sends OnSpawn again.
        PrefabPool.DespawnPrefab(a);
        Assert.False(a.activeSelf);
        var b = PrefabPool.SpawnPrefab(prefab, SpawnData.Create(Vector3.up));
        Assert.Same(a, b);
        Assert.Equal(2, b.GetComponent<SpawnProbe>().spawns);
        Assert.True(b.transform.position == Vector3.up);
        // SpawnData built from a position alone leaves the reused instance's rotation as it was,
        // so forward is still right.
        Assert.True(b.transform.forward == Vector3.right);

        // PoolTicket.Despawn, and below SR_Despawn.OnSignal(true, null), return the instance the
        // same way.
        b.GetComponent<PoolTicket>().Despawn();
        Assert.False(b.activeSelf);
        var c = PrefabPool.SpawnPrefab(prefab, new SpawnData());
        Assert.Same(a, c);
        Frames(1);
        c.GetComponent<SR_Despawn>().OnSignal(true, null);
        Assert.False(c.activeSelf);
        var d = PrefabPool.SpawnPrefab(prefab, new SpawnData());
        // d takes the one pooled instance, so e has to be a new one while d is out.
        var e = PrefabPool.SpawnPrefab(prefab, new SpawnData());
        Assert.NotSame(d, e);

        var loose = new GameObject("loose");
        // An object that never came from a pool is destroyed instead of pooled; DestroyPools then
        // destroys the pooled, inactive e while the active d survives, which == null shows after
        // the frame.
        PrefabPool.DespawnPrefab(loose);
        PrefabPool.DespawnPrefab(e);
        PrefabPool.DestroyPools();
        Frames(1);
        Assert.True(loose == null);
        Assert.True(e == null);
        Assert.True(d != null);
    }

    [Fact]
    public void EachAutoReleaseKindReleases()
    {
        NonBehaviourSingleton<PoolMgr>.Create();
        var timed = Game.Prefab("timed");
        timed.AddComponent<AutoReleaseGO_Time>().Duration = 0.1f;
        var ps = Game.Prefab("ps");
        ps.AddComponent<ParticleSystem>();
        ps.AddComponent<AutoReleaseGO_ParticleSystem>();
        var pred = Game.Prefab("pred");
        pred.AddComponent<AutoReleaseGO_Pred>();

        var t = PrefabPool.SpawnPrefab(timed, new SpawnData());
        var p = PrefabPool.SpawnPrefab(ps, new SpawnData());
        bool keep = true;
        var q = PrefabPool.SpawnPrefab(pred, new SpawnData());
        q.GetComponent<AutoReleaseGO_Pred>().Pred = () => keep;

        // At 0.08 s the timed one is still out; by 0.14 s it is released, while the predicate one
        // stays until its predicate turns false and then goes within one frame.
        Game.Run(0.08f);
        Assert.True(t.activeSelf);
        Game.Run(0.06f);
        Assert.False(t.activeSelf);
        Assert.True(q.activeSelf);
        keep = false;
        Frames(1);
        Assert.False(q.activeSelf);
        Assert.True(p.activeSelf);
        // The particle one outlasts both and is released within the following 5 seconds.
        Game.Run(5f);
        Assert.False(p.activeSelf);

        // a reused timed instance gets its full time again
        Assert.Same(t, PrefabPool.SpawnPrefab(timed, new SpawnData()));
        Game.Run(0.08f);
        Assert.True(t.activeSelf);
    }
}
