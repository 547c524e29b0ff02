/*
 * Moves a flying critter sideways each frame, with knockback and wall reactions that depend on the
 * player's upgrades. It returns true when the critter was killed or stopped at a wall, and false
 * when it moved.
 */
using UnityEngine;

public class Flier : Critter
{
    protected override bool UpdateMovement()
    {
        float pos_x = _data.position.x;

        // A non-negative bounceSpeed means knockback: the critter drifts back while the speed
        // decays, and once it turns negative, normal forward motion resumes.
        if (_data.bounceSpeed >= 0.0f)
        {
            pos_x -= _data.bounceSpeed * Time.deltaTime;
            _data.bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
        }
        else
        {
            pos_x += _data.baseSpeed * Time.deltaTime;
        }

        // Walls count only with Spire; the check uses the new x, so a blocked critter never enters
        // the wall.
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

                // The blocked flag makes DartBoard score once per stay at the wall rather than
                // every frame, and halves animation speed while stuck.
                if (!_data.blocked)
                {
                    if (_world.HasUpgrade(UpgradeType.DartBoard))
                    {
                        _world.UpdateScore(1);
                    }

                    _data.blocked = true;

                    if (_animator != null)
                    {
                        _animator.speed = _data.baseSpeedScale * 0.5f;
                    }
                }

                return true;
            }
        }

        // Leaving the wall clears the flag and restores the animation speed.
        _data.blocked = false;
        if (_animator != null)
        {
            _animator.speed = _data.baseSpeedScale;
        }
        _data.position.x = pos_x;

        return false;
    }
}
