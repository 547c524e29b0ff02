/*
 * Moves a hopping critter: while walking it counts down to the next jump, and while jumping it
 * adds gravity to its vertical speed until it lands back at its target height. Sideways motion
 * during a jump uses the same knockback and wall upgrades as the flier, but a block here only
 * halts x and returns false, so the vertical arc keeps running.
 */
using UnityEngine;

public class Jumper : Critter
{
    [Header("Jumping")]
    public float jumpSpeed;
    public float jumpDelay;
    public float landThreshold;
    public float gravity;

    public override void Reset(CritterData data, CritterState state, Vector3 origin, int active_index, float speed_scale)
    {
        base.Reset(data, state, origin, active_index, speed_scale);

        // A fresh critter starts mid-arc at half jump speed, with a full delay before its next
        // jump.
        _data.jumpSpeed = jumpSpeed * 0.5f;
        _data.jumpRemaining = jumpDelay;
    }
    public override void Reload(CritterData data, int active_index)
    {
        base.Reload(data, active_index);

        // A reloaded critter already below the threshold shows the landing pose instead of the
        // jump.
        if (_data.jumpSpeed < landThreshold)
        {
            _animator.Play(_AnimLand);
        }
    }

    protected override bool UpdateJumping()
    {
        // Comparing speed before and after the gravity step plays the landing animation once, on
        // the frame the speed crosses the threshold.
        bool was_jumping = _data.jumpSpeed > landThreshold;

        _data.jumpSpeed += gravity * Time.deltaTime;

        if (_animator != null)
        {
            _animator.speed = 1.0f;

            if (was_jumping && _data.jumpSpeed < landThreshold)
            {
                _animator.Play(_AnimLand);
            }
        }

        _data.position.y += _data.jumpSpeed * Time.deltaTime;

        // Landing snaps to targetHeight and switches to walking, which brings back the jump
        // countdown.
        if (_data.position.y < targetHeight)
        {
            _data.position.y = targetHeight;
            _data.state = CritterState.Walking;
        }

        float pos_x = _data.position.x;

        if (_data.bounceSpeed >= 0.0f)
        {
            pos_x -= _data.bounceSpeed * Time.deltaTime;
            _data.bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
        }
        else
        {
            pos_x += _data.baseSpeed * Time.deltaTime;
        }

        if (_world.HasUpgrade(UpgradeType.Spire) &&
            _world.obstacles.CheckObstacle(ObstacleType.Wall, pos_x))
        {
            if (_world.HasUpgrade(UpgradeType.ElectricFence))
            {
                if (_settings.Sound == SoundLevel.Full)
                {
                    Upgrade upgrade = _world.upgrades[(int)UpgradeType.ElectricFence];
                    if (upgrade.clip != null)
                    {
                        _audioSource.PlayOneShot(upgrade.clip, 0.25f);
                    }
                }
                Kill(Vector3.zero, 0, true, true, false);
                return true;
            }
            else if (_data.bounceSpeed <= 0.0f)
            {
                if (_world.HasUpgrade(UpgradeType.SillyPutty))
                {
                    _data.bounceSpeed = _world.obstacles.knockbackSpeed;

                    if (_settings.Sound == SoundLevel.Full)
                    {
                        Upgrade upgrade = _world.upgrades[(int)UpgradeType.SillyPutty];
                        if (upgrade.clip != null)
                        {
                            _audioSource.PlayOneShot(upgrade.clip, 0.25f);
                        }
                    }
                }

                if (!_data.blocked)
                {
                    if (_world.HasUpgrade(UpgradeType.DartBoard))
                    {
                        _world.UpdateScore(1);
                    }

                    _data.blocked = true;
                }

                // Unlike the flier, a blocked jumper returns false; only x stays put while the
                // jump goes on.
                return false;
            }
        }

        _data.blocked = false;
        _data.position.x = pos_x;

        return false;
    }

    protected override bool UpdateMovement()
    {
        _data.jumpRemaining -= Time.deltaTime;

        if (_data.jumpRemaining < 0.0f)
        {
            // Starts a new arc at full jump speed with a small lift and step forward, a fresh
            // delay and knockback reset to zero.
            _data.state = CritterState.Jumping;

            if (_animator != null)
            {
                _animator.Play(_AnimJump);
            }

            _data.jumpSpeed = jumpSpeed;

            _data.position.y += 0.1f;
            _data.position.x += 0.1f;

            _data.jumpRemaining = jumpDelay;

            _data.bounceSpeed = 0.0f;
        }
        else if (_animator != null)
        {
            _animator.speed = 1.0f;
        }

        return false;
    }
}
