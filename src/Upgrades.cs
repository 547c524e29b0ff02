/*
 * Runs the upgrade shop and tracks the upgrades owned during a run. Upgrade and UpgradePrice
 * describe each upgrade as set in the inspector. UpgradesData holds the saved state: the owned
 * list, purchase counts, shop slots and prices, and the shop's random generator. Upgrades keeps
 * per-rarity pools of upgrades that can still be offered, plus category counts; Reset rebuilds
 * these for a new run, Reload rebuilds them from saved data, and AddUpgrade shrinks them on
 * purchase. Generate fills the shop slots from those pools, and Configure must run before any
 * other call.
 */
using System;
using UnityEngine;

[Serializable]
public class Upgrade
{
    [Header("Info")]
    public UpgradeType type;
    public UpgradeRarity rarity;
    public UpgradeCategory[] categories;
    public Sprite image;
    public Sprite effect;
    public AudioClip clip;
    public string name;
    public string description;
    /// <summary>
    /// Unique upgrades are owned once, join the active list and leave the pools. Non-unique ones
    /// are consumables that are only counted and can be offered again.
    /// </summary>
    public bool unique;

    [Header("Cost")]
    public UpgradePrice price;

    [Header("Consumable")]
    public int lives = 0;
    public int coins = 0;
    public int points = 0;
}

[Serializable]
public class UpgradePrice : IJSONWriteable, IJSONReadable
{
    public int coins;
    public int lifes;
    public bool allowCoin;
    public bool allowLife;

    public bool ShouldWriteJSON() { return true; }
    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("coins", coins);
        writer.KeyValue("lifes", lifes);
        writer.KeyValue("allowCoin", allowCoin);
        writer.KeyValue("allowLife", allowLife);
    }
    /// <summary>
    /// Fails on the first missing key; fields read before it keep their new values.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("coins", out coins, 0, true)) return false;
        if (!reader.KeyValue("lifes", out lifes, 0, true)) return false;
        if (!reader.KeyValue("allowCoin", out allowCoin, false, true)) return false;
        if (!reader.KeyValue("allowLife", out allowLife, false, true)) return false;
        return true;
    }
}

public class Upgrades
{
    private World _world;
    private UpgradesData _data;
    private Upgrade[] _upgrades;
    /// <summary>
    /// Indexed by [rarity tier, slot], and only the first _availableUpgradeCounts[tier] slots of a
    /// row are live. Entries are upgrade indices that the code compares to and uses as UpgradeType
    /// values, so world.upgrades[i].type must equal i.
    /// </summary>
    private int[,] _availableUpgrades;
    private int[] _availableUpgradeCounts;
    /// <summary>
    /// Scratch copy of the pools, used up while one shop is generated so the real pools stay
    /// untouched.
    /// </summary>
    private int[,] _generateUpgrades;
    private int[] _generateUpgradeCounts;
    private int[] _categories;
    /// <summary>
    /// Number of owned unique upgrades, and the next free slot in _upgrades and _data.upgrades.
    /// </summary>
    private int _index;

    public UpgradeType[] ShopUpgrades
    {
        get
        {
            return _data.shopUpgrades;
        }
    }
    public UpgradePrice[] Prices
    {
        get
        {
            return _data.shopPrices;
        }
    }
    public Upgrade[] Active
    {
        get
        {
            return _upgrades;
        }
    }
    public int NumActive
    {
        get
        {
            return _index;
        }
    }
    public int[] Categories
    {
        get
        {
            return _categories;
        }
    }

    public Upgrades()
    {
        // One slot for each upgrade type, matching the upgrade entries that Reset and Reload walk,
        // plus one counter for each category.
        _upgrades = new Upgrade[(int)UpgradeType.Count];
        _availableUpgrades = new int[(int)UpgradeRarity.Count, (int)UpgradeType.Count];
        _availableUpgradeCounts = new int[(int)UpgradeRarity.Count];
        _generateUpgrades = new int[(int)UpgradeRarity.Count, (int)UpgradeType.Count];
        _generateUpgradeCounts = new int[(int)UpgradeRarity.Count];
        _categories = new int[(int)UpgradeCategory.Count];
        _index = 0;
    }

    public void Configure(World world)
    {
        _world = world;
        if (_world.type == WorldType.Regular) // Game, use save data
        {
            // Uses the save object's own instance, so changes made here are what gets saved.
            _data = SaveData.Instance.upgrades;
        }
        else // Demo use random data
        {
            if (_data == null) // Don't do it more than once, prevents screen flash on demo restart
            {
                _data = new UpgradesData();
            }
        }
    }

    public void Reset(uint seed)
    {
        // The random generator is part of the saved data, so shop rolls resume from the same point
        // after a load. XOR with UpgradesData.Seed gives the shop its own sequence for a given run
        // seed.
        _data.random.Reset(seed ^ UpgradesData.Seed);

        for (int i = 0; i < (int)UpgradeRarity.Count; ++i)
        {
            _availableUpgradeCounts[i] = 0;
        }
        for (int i = 0; i < (int)UpgradeType.Count; ++i)
        {
            _data.hasUpgrade[i] = 0;
            _data.upgrades[i] = UpgradeType.Invalid;
            int rarity = (int)_world.upgrades[i].rarity;
            // Every upgrade, consumables included, goes into the pool of its rarity, so the pools
            // start complete.
            _availableUpgrades[rarity, _availableUpgradeCounts[rarity]] = i;
            ++_availableUpgradeCounts[rarity];
        }
        for (int i = 0; i < _categories.Length; ++i)
        {
            _categories[i] = 0;
        }
        for (int i = 0; i < _upgrades.Length; ++i)
        {
            _upgrades[i] = null;
        }
        for (int i = 0; i < _data.shopUpgrades.Length; ++i)
        {
            _data.shopUpgrades[i] = UpgradeType.Invalid;
            _data.shopPrices[i].coins = 0;
            _data.shopPrices[i].lifes = 0;
            _data.shopPrices[i].allowCoin = false;
            _data.shopPrices[i].allowLife = false;
        }
        _index = 0;
    }

    /// <summary>
    /// Rebuilds the in-memory state from saved data without touching purchase counts, the shop or
    /// the random generator. Owned unique upgrades are replayed in purchase order up to the first
    /// Invalid entry; each is removed from its pool and its slingshot effect is applied again.
    /// </summary>
    public void Reload(uint seed)
    {
        for (int i = 0; i < (int)UpgradeRarity.Count; ++i)
        {
            _availableUpgradeCounts[i] = 0;
        }
        for (int i = 0; i < (int)UpgradeType.Count; ++i)
        {
            int rarity = (int)_world.upgrades[i].rarity;
            _availableUpgrades[rarity, _availableUpgradeCounts[rarity]] = i;
            ++_availableUpgradeCounts[rarity];
        }
        for (int i = 0; i < _categories.Length; ++i)
        {
            _categories[i] = 0;
        }
        for (int i = 0; i < _upgrades.Length; ++i)
        {
            _upgrades[i] = null;
        }

        _index = 0;
        for (int i = 0; i < _data.upgrades.Length; ++i)
        {
            if (_data.upgrades[i] == UpgradeType.Invalid)
            {
                break;
            }
            _upgrades[i] = _world.upgrades[(int)_data.upgrades[i]];
            ++_index;
            UpdateAvailability(_upgrades[i]);
            ApplyUpgrade(_upgrades[i]);
        }
    }

    public bool HasUpgrade(UpgradeType type)
    {
        return _data.hasUpgrade[(int)type] > 0;
    }

    /// <summary>
    /// A negative shop_index records an upgrade that did not come from a shop slot. Returns true
    /// only when a CreditCard or SafetyPin was added, the two purchases that rewrite current shop
    /// prices; consumables and other unique upgrades return false.
    /// </summary>
    public bool AddUpgrade(Upgrade upgrade, int shop_index)
    {
        if (shop_index >= 0)    // Clear this entry in the shop
        {
            _data.shopUpgrades[shop_index] = UpgradeType.Invalid;
            _data.shopPrices[shop_index].coins = 0;
            _data.shopPrices[shop_index].lifes = 0;
            _data.shopPrices[shop_index].allowCoin = false;
            _data.shopPrices[shop_index].allowLife = false;
        }

        // Update total purchases for this type
        // Counts every purchase, so HasUpgrade is true after the first, and a consumable bought
        // twice counts 2.
        ++_data.hasUpgrade[(int)upgrade.type];

        // Don't need to do anything for non unique (consumable) items
        if (!upgrade.unique)
        {
            return false;
        }

        // Handle current upgrade and update categories for unique upgrades
        // Non-unique items (consumables) have invalid categories
        _data.upgrades[_index] = upgrade.type;
        _upgrades[_index] = upgrade;
        ++_index;
        UpdateAvailability(upgrade);
        ApplyUpgrade(upgrade);

        // Fixup prices in the shop if new upgrade has changed them
        if (upgrade.type != UpgradeType.CreditCard && upgrade.type != UpgradeType.SafetyPin) return false;
        for (int i = 0; i < _data.shopUpgrades.Length; ++i)
        {
            if (_data.shopUpgrades[i] != UpgradeType.Invalid && _data.shopPrices[i].coins > 0) // Don't change _data.shopPrices[i].coins == 0 (skull post install)
            {
                Upgrade existingUpgrade = _world.upgrades[(int)_data.shopUpgrades[i]];
                if (upgrade.type == UpgradeType.SafetyPin)    // Safety pin removes coin cost (pretty rare to think you can afford both up front)
                {
                    if (existingUpgrade.price.allowLife)
                    {
                        _data.shopPrices[i].coins = 0;
                        _data.shopPrices[i].lifes = existingUpgrade.price.lifes;
                        _data.shopPrices[i].allowLife = true;
                    }
                }
                else if (upgrade.type == UpgradeType.CreditCard) // Credit card reduces all prices by 20%
                {
                    // Uses the base price rather than the current one, so the discount never
                    // compounds: 25 coins become 20, and 13 become 10 after truncation.
                    _data.shopPrices[i].coins = (int)(existingUpgrade.price.coins * 0.8f);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// rarities holds two ascending cumulative thresholds. With {0.6, 0.9}, a roll of 0.75 picks
    /// tier 1 and a roll of 0.95 picks tier 2. Each slot draws once for its tier and once for its
    /// pick, with more draws for any re-rolls.
    /// </summary>
    public void Generate(ShopType type, float[] rarities)
    {
        // Initialize generation mask from availables
        for (int i = 0; i < (int)UpgradeRarity.Count; ++i)
        {
            _generateUpgradeCounts[i] = _availableUpgradeCounts[i];
            // Copying the pools stops one shop from offering a unique upgrade twice, without
            // removing it from what later shops may offer.
            for (int j = 0; j < _generateUpgradeCounts[i]; ++j)
                _generateUpgrades[i, j] = _availableUpgrades[i, j];
        }

        // Clear prices for non-installation upgrade shop
        if (type == ShopType.Regular)
        {
            for (int i = 0; i < _data.shopPrices.Length; ++i)
            {
                _data.shopPrices[i].coins = 0;
                _data.shopPrices[i].lifes = 0;
            }
        }

        // Determine rarities of available upgrades
        for (int i = 0; i < _data.shopUpgrades.Length; ++i)
        {
            // Determine upgrade tier
            float r = _data.random.Value();
            int tier = 0;
            if (r <= rarities[0]) { tier = 0; }
            else if (r <= rarities[1]) { tier = 1; }
            else { tier = 2; }

            // Select upgrade from tier
            while (true) // falldown to lower tiers when exhausted
            {
                int choices = _generateUpgradeCounts[tier];
                // On the regular shop, a tier with no unique upgrade left is exhausted too.
                if (type == ShopType.Regular)
                {
                    int unique_count = 0;
                    for (int j = 0; j < choices; ++j)
                        if (_world.upgrades[_generateUpgrades[tier, j]].unique) ++unique_count;
                    if (unique_count == 0) choices = 0;
                }
                if (choices == 0)   // Exhausted choices, move to next tier
                {
                    if (tier == 0) // End, no more upgrades available
                    {
                        // The remaining slots are cleared, but their prices are left as they were.
                        for (int j = i; j < _data.shopUpgrades.Length; ++j) _data.shopUpgrades[j] = UpgradeType.Invalid;
                        return;
                    }
                    // An empty tier drops to the tier below: a tier 2 roll with tier 2 exhausted
                    // takes from tier 1, then tier 0.
                    tier -= 1;
                    continue;
                }
                else // Select an upgrade from current tier
                {
                    int index = _data.random.Range(0, choices);
                    int generated = _generateUpgrades[tier, index];
                    Upgrade upgrade = _world.upgrades[generated];

                    // On the regular shop, only generate unique upgrades
                    if (type == ShopType.Regular)
                    {
                        // Try again until you find a unique upgrade
                        while (!upgrade.unique)
                        {
                            // Re-rolls within the same tier; a rejected pick stays in the scratch
                            // pool.
                            index = _data.random.Range(0, choices);
                            generated = _generateUpgrades[tier, index];
                            upgrade = _world.upgrades[generated];
                        }
                    }

                    // Add to shop
                    _data.shopUpgrades[i] = upgrade.type;
                    if (upgrade.unique) // Don't remove non-unique from the generation list
                    {
                        // Swap-remove: the last live entry moves into the picked slot, so [4, 9,
                        // 12] with 9 picked leaves [4, 12].
                        _generateUpgradeCounts[tier]--;
                        _generateUpgrades[tier, index] = _generateUpgrades[tier, choices - 1];
                    }

                    // Compute price based on upgrade and discounts
                    if (type == ShopType.Regular)
                    {
                        // Only the regular shop sets prices and flags; other shop types keep
                        // whatever prices the slots already hold.
                        float multiplier = 1f;

                        // Apply discount below
                        if (_data.hasUpgrade[(int)UpgradeType.CreditCard] > 0)
                        {
                            multiplier = 0.8f;
                        }

                        // Pay with money
                        if (upgrade.price.allowCoin)
                        {
                            // Truncates, so a 25-coin price with the CreditCard becomes 20.
                            _data.shopPrices[i].coins = (int)(upgrade.price.coins * multiplier);
                            _data.shopPrices[i].allowCoin = true;
                        }
                        else
                        {
                            _data.shopPrices[i].coins = 0;
                            _data.shopPrices[i].allowCoin = false;
                        }

                        // Pay with stoping leaves
                        if (upgrade.price.allowLife)
                        {
                            _data.shopPrices[i].lifes = upgrade.price.lifes;
                            _data.shopPrices[i].allowLife = true;

                            // Life is forever
                            if (_data.hasUpgrade[(int)UpgradeType.SafetyPin] > 0)
                            {
                                // With the SafetyPin, any upgrade payable in lives loses its coin
                                // cost, even when coins were allowed.
                                _data.shopPrices[i].coins = 0;
                            }
                        }
                        else
                        {
                            _data.shopPrices[i].lifes = 0;
                            _data.shopPrices[i].allowLife = false;
                        }
                    }
                    break; // Generated an upgrade, exit while loop
                }
            }
        }
    }

    /// <summary>
    /// Adds this upgrade's categories to the counts and swap-removes it from its rarity pool. For
    /// example, pool [4, 9, 12, 20] without 9 becomes [4, 20, 12] with a count of 3.
    /// </summary>
    private void UpdateAvailability(Upgrade upgrade)
    {
        for (int i = 0; i < upgrade.categories.Length; ++i)
        {
            _categories[(int)upgrade.categories[i]]++;
        }

        // Remove unique upgrade from availability list in the correct tier
        int index = (int)upgrade.rarity;
        {
            int count = _availableUpgradeCounts[index];
            for (int i = 0; i < count; ++i)
            {
                if (_availableUpgrades[index, i] == (int)upgrade.type)  // Search availability list for this unique upgrade
                {
                    _availableUpgrades[index, i] = _availableUpgrades[index, count - 1]; // Copy last element here (shuffle)
                    break;
                }
            }
        }
        _availableUpgradeCounts[index] -= 1;
    }

    /// <summary>
    /// Effects stack per upgrade. ExerciseBall and ExerciseMat each add 3 to the bonus speed, and
    /// RubberBand and RubberGlove each add -0.1 to the bonus timeout.
    /// </summary>
    private void ApplyUpgrade(Upgrade upgrade)
    {
        if (upgrade.type == UpgradeType.ExerciseBall || upgrade.type == UpgradeType.ExerciseMat)
        {
            _world.slingshot.AddBonusSpeed(3f);
            _world.slingshot.EnableUpgrade(upgrade.type);
        }

        if (upgrade.type == UpgradeType.RubberBand || upgrade.type == UpgradeType.RubberGlove)
        {
            _world.slingshot.AddBonusTimeout(-0.1f);
            _world.slingshot.EnableUpgrade(upgrade.type);
        }
    }
}

public class UpgradesData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Number of shop slots; the shop arrays are sized from it when an UpgradesData is built.
    /// </summary>
    public static int ShopSize = 3;
    public static uint Seed = 0xBABA8484;

    /// <summary>
    /// Purchase count per upgrade index, consumables included.
    /// </summary>
    public int[] hasUpgrade;
    /// <summary>
    /// Owned unique upgrades in purchase order, padded with Invalid.
    /// </summary>
    public UpgradeType[] upgrades;

    public UpgradeType[] shopUpgrades;
    public UpgradePrice[] shopPrices;
    public RandomInt random;

    public UpgradesData()
    {
        hasUpgrade = new int[(int)UpgradeType.Count];

        upgrades = new UpgradeType[(int)UpgradeType.Count];
        for (int i = 0; i < upgrades.Length; ++i)
        {
            upgrades[i] = UpgradeType.Invalid;
        }
        
        shopUpgrades = new UpgradeType[ShopSize];
        for (int i = 0; i < shopUpgrades.Length; ++i)
        {
            shopUpgrades[i] = UpgradeType.Invalid;
        }
        shopPrices = new UpgradePrice[ShopSize];
        for (int i = 0; i < shopUpgrades.Length; ++i)
        {
            shopPrices[i] = new UpgradePrice();
        }
        random = new RandomInt();
    }

    public bool ShouldWriteJSON() { return true; }
    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("hasUpgrade", hasUpgrade);
        writer.KeyValue("upgrades", upgrades, UpgradeType.Invalid);
        writer.KeyValue("shopUpgrades", shopUpgrades);
        writer.KeyValue("shopPrices", shopPrices);
        writer.KeyValue("random", random);
    }
    public bool ReadJSON(JSONReader reader)
    {
        // Reads into the arrays and objects the constructor already built, and fails on the first
        // missing key.
        if (!reader.KeyValue("hasUpgrade", hasUpgrade)) return false;
        if (!reader.KeyValue("upgrades", upgrades)) return false;
        if (!reader.KeyValue("shopUpgrades", shopUpgrades)) return false;
        if (!reader.KeyValue("shopPrices", shopPrices)) return false;
        if (!reader.KeyValue("random", random)) return false;
        return true;
    }
}
