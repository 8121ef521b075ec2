using UnityEngine;

namespace OBDEZA.MathKnight
{
    /// <summary>
    /// Inspector values of the player and of each enemy.
    /// </summary>
    public class BasicData : MonoBehaviour
    {
        public float _hp = 3f;
        public float _atkPwr = 1f;
        [Tooltip("velocity change per second")]
        public float _acceleration = 20f;
        public float _fwdSpeed = 5f;
        public float _backSpeed = 3f;
        [Tooltip("turning speed, in deg/s")]
        public float _angSpeed = 360f;

        float _spawnHP;

        void Awake()
        {
            _spawnHP = _hp;
        }

        // a pooled enemy comes back with the HP it was made with, not the HP it died with
        void OnSpawn()
        {
            _hp = _spawnHP;
        }

        public float HP { get { return _hp; } set { _hp = value; } }
        public float AtkPwr { get { return _atkPwr; } set { _atkPwr = value; } }
        public float Acceleration { get { return _acceleration; } set { _acceleration = value; } }
        public float FwdSpeed { get { return _fwdSpeed; } set { _fwdSpeed = value; } }
        public float BackSpeed { get { return _backSpeed; } set { _backSpeed = value; } }
        public float AngSpeed { get { return _angSpeed; } set { _angSpeed = value; } }
    }
}
