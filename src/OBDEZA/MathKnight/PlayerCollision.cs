/*
 * Routes the player's collisions into hit handling by the player's current state, calling the
 * player and the enemy's BaseAgent as a pair. In Normal state, touching an enemy weapon or shield
 * hurts the player. In Attack state the player damages enemies, still takes the hit from shields
 * and bounces off world objects. In Evade state only enemy weapons register.
 */
using ExtMethods;
using OBDEZA.Constants;
using UnityEngine;

namespace OBDEZA.MathKnight
{
    public class PlayerCollision: MonoBehaviour
    {

        private PlayerCtrl _pctrl;


        private void Start()
        {
            _pctrl = this.AssertGetComponent<PlayerCtrl>();
        }

        private void OnCollisionEnter(Collision c)
        {
            if (_pctrl.curState == EPlayerState.Normal) {
                //hit enemy weapon
                if (c.rigidbody && c.rigidbody.CompareTag("Enemy") && c.collider.CompareTag("Weapon")) {
                    BaseAgent ba = c.rigidbody.AssertGetComponent<BaseAgent>();
                    _pctrl.OnBeHit(c, ba);
                    ba.OnHit(c, _pctrl);

                }
                else if (c.gameObject.layer == Layers.layer_Shield) {
                    // Shields are found by layer, and their agent is searched up the hierarchy
                    // from the rigidbody, so the shield collider need not sit on the agent object.
                    BaseAgent ba = c.rigidbody.GetComponentInParent<BaseAgent>();
                    Dbg.Assert(ba != null, "PlayerCollision: failed to get BaseAgent from shield parent");
                    _pctrl.OnBeHit(c, ba);
                    ba.OnHit(c, _pctrl);
                    _pctrl.BounceBack(c.relativeVelocity, 2f);
                }
            }
            else if (_pctrl.curState == EPlayerState.Attack) {
                //attack enemy
                if (c.rigidbody && c.rigidbody.CompareTag("Enemy")) {
                    BaseAgent ba = c.rigidbody.AssertGetComponent<BaseAgent>();
                    _pctrl.OnHit(c, ba);
                    ba.OnBeHit(c, _pctrl);
                    _pctrl.BounceBack(c.relativeVelocity, 2f);
                }
                else if (c.gameObject.layer == Layers.layer_Shield) {
                    BaseAgent ba = c.rigidbody.GetComponentInParent<BaseAgent>();
                    Dbg.Assert(ba != null, "PlayerCollision: failed to get BaseAgent from shield parent");
                    _pctrl.OnBeHit(c, ba);
                    ba.OnHit(c, _pctrl);
                    _pctrl.BounceBack(c.relativeVelocity, 2f);
                }
                else if (c.gameObject.layer == Layers.layer_Obj) {
                    // Plain objects only play a sound and give a weaker bounce of 1.
                    DarkTonic.MasterAudio.MasterAudio.PlaySound("Hit");
                    _pctrl.BounceBack(c.relativeVelocity, 1f);
                }
            }
            else if (_pctrl.curState == EPlayerState.Evade) {
                // While evading, shields and world objects are ignored; only an enemy weapon still
                // lands.
                if (c.rigidbody && c.rigidbody.CompareTag("Enemy") && c.collider.CompareTag("Weapon")) {
                    BaseAgent ba = c.rigidbody.AssertGetComponent<BaseAgent>();
                    _pctrl.OnBeHit(c, ba);
                    ba.OnHit(c, _pctrl);

                }
            }
        }
    }
}
