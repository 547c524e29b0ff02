/*
 * One pickup on the field: a Life, Death, Clock or Coin that drifts down under its parachute until
 * a nut or a blast hits it, or it lands and is spent. Powerups pools these, hands each the saved
 * PowerupData of its slot, and takes it back once it is done. Consume applies the pickup's effect
 * through World: a Life adds lives (one more with the Pacemaker bonus), a Death clears the field of
 * critters, a Clock stops time and a Coin adds money (more with a bonus).
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
    // ------------------------------------------ private ------------------------------------------

    private World _world;
    private PowerupData _data;
    private int _index;
    /// <summary>
    /// Seconds left of the activation before the pickup goes back to its pool.
    /// </summary>
    private float _activeRemaining;

    // ------------------------------------------ public ------------------------------------------

    public PowerupType type;

    [Header("Movement")]
    public float fallSpeed = 0.5f;
    /// <summary>
    /// A pickup that falls to this height has landed and is spent without effect.
    /// </summary>
    public float groundHeight = 0.0f;
    public float activeTime = 0.5f;

    [Header("Effect")]
    public int lives = 1;
    public int clockSeconds = 3;
    public int coins = 1;
    public float volume = 0.5f;

    public void Configure(World world)
    {
        _world = world;
    }

    /// <summary>
    /// A new pickup at position, falling, with no bonus.
    /// </summary>
    public void Reset(PowerupData data, Vector3 position, int index)
    {
        data.state = PowerupState.Falling;
        data.position = position;
        data.bonus = 0;
        Reload(data, index);
    }

    /// <summary>
    /// Takes up the saved slot as it was; an activated pickup finishes its activation.
    /// </summary>
    public void Reload(PowerupData data, int index)
    {
        _data = data;
        _index = index;
        _activeRemaining = activeTime;
        transform.position = data.position;
    }

    public void SetBonus(int bonus)
    {
        _data.bonus = bonus;
    }

    /// <summary>
    /// Applies the effect once; a pickup already activated does nothing more.
    /// </summary>
    public void Consume()
    {
        if (_data == null || _data.state != PowerupState.Falling)
            return;
        _data.state = PowerupState.Activated;
        _activeRemaining = activeTime;

        switch (type)
        {
            case PowerupType.Life:
                _world.UpdateLives(lives + _data.bonus, false);
                break;
            case PowerupType.Death:
                _world.KillAll(volume);
                break;
            case PowerupType.Clock:
                _world.StopTime(clockSeconds + _world.ClockBonus(), volume, TimeStopType.Powerup);
                break;
            case PowerupType.Coin:
                _world.UpdateMoney(coins + _data.bonus, volume);
                break;
        }
    }

    // ------------------------------------------ Unity ------------------------------------------

    private void Update()
    {
        if (_data == null || _world == null || _world.State != WorldState.Playing)
            return;

        if (_data.state == PowerupState.Activated)
        {
            _activeRemaining -= Time.deltaTime;
            if (_activeRemaining <= 0.0f)
                _world.powerups.ReleasePowerup(_index);
            return;
        }

        _data.position.y -= fallSpeed * Time.deltaTime;
        transform.position = _data.position;
        if (_data.position.y <= groundHeight)
            _world.powerups.ReleasePowerup(_index);
    }
}
