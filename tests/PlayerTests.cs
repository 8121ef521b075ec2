/*
 * Plays the example Level scene through the player controller: movement input, shape switching,
 * attack, cooldown and evade timing, pausing, contact outcomes by state, death, bounce pads, loot
 * and the calculator the loot feeds. LoadLevel loads the scene and caches the player's collider
 * and rigidbody in fields. The tests drive input with Game.Press and Input.SetAxis, then wait with
 * Frames, Game.Run or Game.RunUntil. Results are read from the player's state, velocity and HP,
 * from logged lines and from global events. The last test uses Calc on its own, without the scene.
 */
using OBDEZA;
using OBDEZA.MathKnight;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests : EngineTest
{
    /// <summary>
    /// Set by LoadLevel, which every scene test calls first.
    /// </summary>
    PlayerCtrl m_player;
    Collider m_body;
    Rigidbody m_rb;

    /// <summary>
    /// The example's Level scene, its first enemy spawned.
    /// </summary>
    void LoadLevel()
    {
        Game.AddScenes();
        SceneManager.LoadScene("Level");
        Frames(2);
        m_player = PlayerCtrl.instance;
        m_body = m_player.GetComponent<Collider>();
        m_rb = m_player.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Waits, under the default limit of RunUntil, for an object tagged Enemy and fails the test if
    /// none appears.
    /// </summary>
    static GameObject Enemy()
    {
        GameObject enemy = null;
        Assert.True(Game.RunUntil(() => (enemy = GameObject.FindGameObjectWithTag("Enemy")) != null));
        return enemy;
    }

    /// <summary>
    /// Presses Attack and requires the Attack state within 0.1 s.
    /// </summary>
    void Attack()
    {
        Game.Press("Attack");
        Assert.True(Game.RunUntil(() => m_player.curState == EPlayerState.Attack, 0.1f));
    }

    /// <summary>
    /// A plain box collider on the given layer, with no body.
    /// </summary>
    static Collider Wall(int layer)
    {
        var wall = new GameObject("wall") { layer = layer };
        return wall.AddComponent<BoxCollider>();
    }

    [Fact]
    public void InputBecomesCommandsThroughTheTree()
    {
        LoadLevel();
        // two frames a physics step: one step's moves change velocity by one step's acceleration
        Time.fixedDeltaTime = 0.04f;
        Input.SetAxis("Vertical", 1f);
        Frames(4);
        var before = m_rb.velocity;
        Frames(2);
        // Two frames at a 0.04 s physics step give one step's velocity change, at least 0.3 and at
        // most Acceleration * 0.04.
        Assert.InRange((m_rb.velocity - before).magnitude, 0.3f, m_player.basicData.Acceleration * 0.04f);
        Time.fixedDeltaTime = 0.02f;
        Game.Run(0.5f);
        Input.SetAxis("Vertical", 0f);
        // After 0.5 s of forward input the player moves faster than 4 along z, with almost no x
        // drift, and faces exactly +z.
        Assert.True(m_rb.velocity.z > 4f && Mathf.Abs(m_rb.velocity.x) < 0.01f);
        Assert.True(m_player.transform.forward == Vector3.forward);

        Game.Press("Transform");
        Frames(1);
        Assert.Equal(ESymbol.Subtract, m_player._curSymbol);
        // The symbol changes to Subtract, and of the four shape renderers only index 1 stays
        // enabled.
        for (int i = 0; i < 4; ++i) Assert.Equal(i == 1, m_player._shapeRders[i].enabled);

        Attack();
        float start = Time.time;
        Frames(1);
        // The attack lunges past 14 along z on its first frame.
        Assert.True(m_rb.velocity.z > 14f);
        // The attack ends within 3 s, lasting at least minAtkDuration, and it ends with the speed
        // below minAtkSpeed.
        Assert.True(Game.RunUntil(() => m_player.curState == EPlayerState.Normal, 3f));
        Assert.True(Time.time - start >= m_player._paramAttack.minAtkDuration);
        Assert.True(m_rb.velocity.magnitude < m_player._paramAttack.minAtkSpeed);
    }

    [Fact]
    public void AttackCooldownExtraForceAndEvadeTime()
    {
        LoadLevel();
        Attack();
        Input.SetAxis("Horizontal", 1f);
        Frames(3);
        // Sideways input still steers the player while attacking.
        Assert.True(m_rb.velocity.x > 0.5f);
        // two frames a physics step: still one step's extra force
        Time.fixedDeltaTime = 0.04f;
        Frames(2);
        float before = m_rb.velocity.x;
        Frames(2);
        Input.SetAxis("Horizontal", 0f);
        Time.fixedDeltaTime = 0.02f;
        // Over two frames that make one 0.04 s step, the x gain stays at or below one step of
        // extraForce, plus a small tolerance.
        Assert.InRange(m_rb.velocity.x - before, 0.1f, m_player._paramAttack.extraForce * 0.04f + 0.001f);
        Assert.True(Game.RunUntil(() => m_player.curState == EPlayerState.Normal, 3f));

        // A second press inside the cooldown leaves the player Normal. After a full cooldown,
        // Attack works again.
        Game.Press("Attack");
        Frames(2);
        Assert.Equal(EPlayerState.Normal, m_player.curState);
        Game.Run(m_player._paramAttack.cooldown);
        Attack();

        Game.Press("Evade");
        Frames(1);
        Assert.Equal(EPlayerState.Evade, m_player.curState);
        float start = Time.time;
        Assert.True(Game.RunUntil(() => m_player.curState == EPlayerState.Normal, 2f));
        // Evade lasts maxDuration, to one decimal place.
        Assert.Equal(m_player._paramEvade.maxDuration, Time.time - start, 1);
    }

    [Fact]
    public void CancelPausesAndOldCommandsAreDropped()
    {
        LoadLevel();
        bool paused = false;
        // The handler only records that a pause event fired.
        GlobalEventSet.Instance.SubscribeEvent("EvtPause", e => { paused = true; return SubscribeSlot.RES.KILLME; });
        Game.Press("Cancel");
        Assert.True(paused);
        // Pausing stops time and unlocks the cursor.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Input.SetAxis("Vertical", 1f);
        Frames(6);
        Input.SetAxis("Vertical", 0f);
        m_player.UnPause();
        Frames(1);
        Assert.Equal(1f, Time.timeScale);
        // of the six moves made while paused, the two older than five frames are dropped
        Assert.Equal(2, logs.FindAll(l => l.Contains("Stale cmd")).Count);
        // The moves still kept after unpausing move the player forward.
        Assert.True(m_rb.velocity.z > 0f);
    }

    [Fact]
    public void AttackHurtsTheEnemyAndItsWeaponKillsThePlayer()
    {
        LoadLevel();
        // Each effect prefab is tagged "fx:" plus its name, so the assertions can find its
        // instances by tag.
        foreach (var fx in new[] { ConfigData.HitFx, ConfigData.BeHitFx, ConfigData.DieFx, ConfigData.TombStone }) fx.tag = "fx:" + fx.name;
        BaseAgent hit = null;
        GlobalEventSet.Instance.SubscribeEvent("EvtHitEnemy", e => { hit = ((EvtHitEnemy)e).agent; return SubscribeSlot.RES.KILLME; });
        var enemy = Enemy();

        Attack();
        EngineLoop.Collide(m_body, enemy.GetComponent<BoxCollider>(), enemy.transform.position);
        // Hitting the enemy while attacking drops its HP to 1, fires EvtHitEnemy for that enemy
        // and ends the attack with a bounce back.
        Assert.Equal(1f, enemy.GetComponent<BasicData>().HP);
        Assert.Same(enemy.GetComponent<BaseAgent>(), hit);
        Assert.Equal(EPlayerState.Normal, m_player.curState);
        Assert.True(Logged("BounceBack"));
        Assert.NotNull(GameObject.FindGameObjectWithTag("fx:hitFx"));

        var weapon = enemy.transform.Find("Weapon").GetComponent<Collider>();
        // Three weapon hits, one frame apart, kill the player: the hit, death and tomb effects
        // appear, every renderer and the camera rig turn off, and the game moves to the GameOver
        // level.
        for (int i = 0; i < 3; ++i)
        {
            EngineLoop.Collide(m_body, weapon, m_player.transform.position);
            Frames(1);
        }
        Assert.Equal(EPlayerState.Dead, m_player.curState);
        Assert.NotNull(GameObject.FindGameObjectWithTag("fx:beHitFx"));
        Assert.NotNull(GameObject.FindGameObjectWithTag("fx:dieFx"));
        Assert.NotNull(GameObject.FindGameObjectWithTag("fx:tombStone"));
        Assert.All(m_player.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        Assert.False(m_player._camRig.enabled);
        Assert.True(Game.RunUntil(() => Levels.activeLevelName == "GameOver"));
    }

    [Fact]
    public void TheStateDecidesWhatAContactDoes()
    {
        LoadLevel();
        var enemy = Enemy();
        var data = m_player.basicData;
        var body = enemy.GetComponent<BoxCollider>();
        var weapon = enemy.transform.Find("Weapon").GetComponent<Collider>();

        // Normal: the enemy's body does nothing, its shield hurts and bounces
        EngineLoop.Collide(m_body, body, Vector3.zero);
        // The player starts at 3 HP, and touching the enemy's body in the Normal state takes none
        // away.
        Assert.Equal(3f, data.HP);
        var shield = new GameObject("shield") { layer = LayerMask.NameToLayer("Shield") };
        shield.transform.SetParent(enemy.transform, false);
        EngineLoop.Collide(m_body, shield.AddComponent<BoxCollider>(), Vector3.zero);
        Assert.Equal(2f, data.HP);
        Assert.True(Logged("BounceBack"));

        // Evade: weapons still hurt
        Game.Press("Evade");
        Frames(1);
        EngineLoop.Collide(m_body, weapon, Vector3.zero);
        Assert.Equal(1f, data.HP);
        Assert.True(Game.RunUntil(() => m_player.curState == EPlayerState.Normal, 2f));

        // Attack: an object bounces the player back once within the cooldown
        Game.Run(m_player._paramAttack.cooldown);
        Attack();
        logs.Clear();
        var wall = Wall(LayerMask.NameToLayer("Obj"));
        EngineLoop.Collide(m_body, wall, Vector3.zero);
        EngineLoop.Collide(m_body, wall, Vector3.zero);
        // During an attack, two contacts with a wall on the Obj layer give one bounce back and
        // play the Hit sound. The next frame the player moves backward.
        Assert.Single(logs.FindAll(l => l.StartsWith("BounceBack")));
        Assert.True(Logged("PlaySound: Hit"));
        Frames(1);
        Assert.True(m_rb.velocity.z < 0f);
        Game.Run(m_player._paramBounceBack.bounceCooldown);
        EngineLoop.Collide(m_body, wall, Vector3.zero);
        // After bounceCooldown, a third contact bounces again. None of the wall hits cost HP,
        // which stays at 1.
        Assert.Equal(2, logs.FindAll(l => l.StartsWith("BounceBack")).Count);
        Assert.Equal(1f, data.HP);
    }

    [Fact]
    public void DeathTriggerKillsAndTheBouncePadPushesUp()
    {
        LoadLevel();
        var enemy = Enemy();
        var pit = new GameObject("pit").AddComponent<BoxCollider>();
        pit.gameObject.AddComponent<DeathTrigger>();
        EngineLoop.Trigger(pit, enemy.GetComponent<Collider>());
        Assert.True(enemy.GetComponent<BaseAgent>().IsDead);

        var pad = new GameObject("pad").AddComponent<BoxCollider>();
        pad.gameObject.AddComponent<Bounce>();
        // A contact with a wall that has no body plays no bounce sound, so the single sound comes
        // from the player.
        EngineLoop.Collide(pad, Wall(0), Vector3.zero);
        m_rb.velocity = new Vector3(0f, -4f, 0f);
        EngineLoop.Collide(pad, m_body, Vector3.zero);
        Frames(1);
        // 15 + |-4| * 2, then one step of the player's drag
        Assert.Equal((-4f + 23f) * (1f - 3f * 0.02f), m_rb.velocity.y, 3);
        Assert.Single(logs.FindAll(l => l.Contains("PlaySound: Bounce")));

        EngineLoop.Trigger(pit, m_body);
        Frames(1);
        Assert.Equal(EPlayerState.Dead, m_player.curState);
    }

    [Fact]
    public void LootSpinsShrinksAndFeedsCalc()
    {
        LoadLevel();
        bool? done = null;
        GlobalEventSet.Instance.SubscribeEvent("EvtCalcDone", e => { done = ((EvtCalcDone)e).success; return SubscribeSlot.RES.KILLME; });
        var prefab = Game.Loot();
        prefab.GetComponent<LootNum>()._shrinkTime = 0.5f;
        var loot = PrefabPool.SpawnPrefab(prefab, SpawnData.Create(Vector3.one));
        // Five frames in, the spawned loot has turned.
        Frames(5);
        Assert.True(loot.transform.rotation != Quaternion.identity);
        // 0.4 s into its 0.5 s shrink from 1 to 0.2
        Game.Run(5.8f);
        // At 0.4 s into the shrink, the scale is 1 - 0.8 * (0.4 / 0.5) = 0.36, inside the checked
        // range.
        Assert.InRange(loot.transform.localScale.x, 0.3f, 0.42f);
        // Another 0.2 s passes the end of the shrink, and the loot goes inactive.
        Game.Run(0.2f);
        Assert.False(loot.activeSelf);

        loot = PrefabPool.SpawnPrefab(prefab, SpawnData.Create(Vector3.one));
        // A copy spawned again from the pool starts at full scale.
        Assert.Equal(1f, loot.transform.localScale.x);
        EngineLoop.Collide(loot.GetComponent<Collider>(), m_body, Vector3.one);
        // Picking up the loot removes it and adds 2 with Plus to the player's calculator. The
        // result becomes 3 and is reported as a success.
        Assert.False(loot.activeSelf);
        Assert.Equal(new[] { 2 }, m_player.calc.Ops);
        Assert.Equal(ESymbol.Plus, m_player.calc.Syms[0]);
        Assert.Equal(3, m_player.calc.Result);
        Assert.True(done);
    }

    [Fact]
    public void CalcKeepsPrecedenceAndStopsWhenFull()
    {
        var calc = new GameObject("calc").AddComponent<Calc>();
        bool? done = null;
        // The handler returns DONE, and it receives both results below.
        GlobalEventSet.Instance.SubscribeEvent("EvtCalcDone", e => { done = ((EvtCalcDone)e).success; return SubscribeSlot.RES.DONE; });

        // Reset takes a start value, the result expected for success and an operand count.
        // Operators keep precedence: 1 + 2 * 3 = 7, and then 1 + 6 - 4 / 2 = 5.
        calc.Reset(1, 0, 4);
        calc.AddOpAndSymbol(2, ESymbol.Plus);
        calc.AddOpAndSymbol(3, ESymbol.Multiply);
        Assert.Equal(7, calc.Result);
        calc.AddOpAndSymbol(4, ESymbol.Subtract);
        // With three of four operands, no result is reported yet.
        Assert.Null(done);
        calc.AddOpAndSymbol(2, ESymbol.Divide);
        Assert.Equal(5, calc.Result);
        // The fourth operand fills the calculator, and 5 is not the expected 0, so it reports
        // failure.
        Assert.False(done);
        // A fifth operand is refused, and the count and result stay as they were.
        calc.AddOpAndSymbol(9, ESymbol.Plus);
        Assert.Equal(4, calc.OpCnt);
        Assert.Equal(5, calc.Result);

        calc.Reset(1, -23, 3);
        calc.AddOpAndSymbol(2, ESymbol.Subtract);
        calc.AddOpAndSymbol(3, ESymbol.Multiply);
        calc.AddOpAndSymbol(4, ESymbol.Multiply);
        // 1 - 2 * 3 * 4 = -23 matches the expected result and fills all three slots, so it reports
        // success.
        Assert.Equal(-23, calc.Result);
        Assert.True(done);
    }
}
