/*
 * Declares the shared enumerations for game states, platforms, item kinds, input actions and UI
 * choices, used as switch cases, array indices and serialized field values across the game. Enums
 * that start at Invalid = -1 and end with Count keep their real members at 0 to Count - 1. Count
 * can therefore size an array indexed by the enum, and Invalid stays outside that range. Members
 * of the other enums take implicit values from 0 in declaration order, so a default-initialized
 * field holds the first member.
 */
using System;

public enum WorldType
{
     Regular,
     Tutorial,
     Menu
}

/// <summary>
/// Each platform owns one bit, so values combine with | and are tested with &amp;. Desktop is 1|2|4
/// = 7, Mobile is 16|32 = 48, and All is 7|8|48|64 = 127. None, being 0, matches no platform under
/// an &amp; test.
/// </summary>
[Flags]
public enum PlatformType
{
     None = 0,
     Windows = 1 << 0,
     Linux = 1 << 1,
     MacOS = 1 << 2,
     Steam = 1 << 3,
     Android = 1 << 4,
     IOS = 1 << 5,
     Web = 1 << 6,
     Desktop = Windows | Linux | MacOS,
     Mobile = Android | IOS,
     All = Desktop | Steam | Mobile | Web
}

public enum AccountType
{
     Local,
     PlayStore,
     GameCenter,
     Steam
}

public enum WorldState
{
     Playing,
     Paused,
     Over,
     Modal,
     Shop,
     Upgrade,
     RoundOver
}

/// <summary>
/// Invalid = -1 puts Pacemaker at 0 and Count at 40, the number of real upgrades. The grouping
/// comments do not affect any value. Inserting a member shifts every later value and changes what
/// any upgrade stored by its number refers to.
/// </summary>
public enum UpgradeType
{
     Invalid = -1,

     // Life
     Pacemaker,
     Aspirin,
     Stethoscope,
     Heart,
     SuperHeart,

     // Clock
     PocketWatch,
     PillBottle,

     // Skull
     LooseChange,
     MovieTicket,
     Rosary,
     PaperStraw,
     Talisman,
     BallCap,
     DiceBag,
     CreditCard,
     LuckyCoin,
     SafetyPin,
     LotteryTicket,

     // Wall
     ElectricFence,
     SillyPutty,
     SpareBoards,
     Spire,
     Thorns,

     // Puddle
     DartBoard,
     BananaPeel,
     BubbleTea,
     ParkingTicket,

     // Explosion
     NutCracker,
     Burrito,
     Firecracker,

     // Slingshot
     ExerciseBall,
     ExerciseMat,
     RubberBand,
     RubberGlove,
     KnittingNeedles,
     RustySpring,
     Handkerchief,
     BugSpray,

     // General
     Scorecard,
     Scoreboard,

     Count
}

public enum SoundLevel
{
     None,
     Minimal,
     Full
}

public enum QualityLevel
{
     Low,
     Medium,
     High
}

public enum AchievementType
{
     ThatsNuts,
     Slinger,
     Nutty,
     SharpShooter,
     AntiAir,
     Score100,
     Score200,
     Score500,
     HotPotato,
     BigBoom,
     Sluggish,
     ChickenSandwich,
     Overkill,
     Robust,
     Timelord,
     Stylist,
     /// <summary>
     /// Count equals 16, one past the last achievement, so it can size per-achievement arrays.
     /// </summary>
     Count
}

public enum ControllerType
{
     Default,
     XBox,
     PlayStation
}

public enum TutorialState
{
     Slingshot,
     Critter,
     Walking,
     Running,
     Acorn,
     Coconut,
     Walnut,
     Pistachio,
     Powerup,
     Coin,
     Scavenger,
     Done
}

public enum GameModeType
{
     Endless,
     Scavenger
}

public enum ActionSetType
{
     MainMenu,
     InGame
}

public enum ActionType
{
     MenuUp,
     MenuDown,
     MenuLeft,
     MenuRight,
     MenuSelect,
     MenuBack,
     MenuPageLeft,
     MenuPageRight,
     MenuSecondary,
     MenuTertiary,
     Fire,
     Sound,
     Music,
     Pause
}

public enum FoliageType
{
     Grass,
     Flower
}

public enum NutType
{
     Invalid = -1,
     Acorn,
     Coconut,
     Walnut,
     Pistachio,
     Count
}

public enum NutState
{
     Static,
     Dynamic,
     Expiring
}

public enum CritterType
{
     Invalid = -1,
     Hamster,
     Squirrel,
     Goose,
     Chicken,
     Dog,
     Grasshopper,
     Hawk,
     Mangolin,
     Count
}

public enum CritterState
{
     Walking,
     WalkingDitching,
     Falling,
     Jumping,
     Flying,
     Rolling,
     Dying
}

public enum SlingshotState
{
     Idle,
     Drawing,
     Firing,
     Recoiling
}

public enum PowerupType
{
     Invalid = -1,
     Life,
     Death,
     Clock,
     Coin,
     Count
}

public enum PowerupState
{
     Falling,
     Activated
}

public enum ObstacleType
{
     Invalid = -1,
     Puddle,
     Wall,
     Count
}

public enum GlobalScorePosition
{
     Explicit,
     Initial,
     Home
}

public enum ThemeType
{
     Park,
     France,
     Canada,
     Japan,
     China,
     Taiwan,
     Egypt
}

public enum ThemeWeatherType
{
     None,
     Rainy,
     Snowy,
     Flower
}

public enum ShopType
{
     Starter,
     Regular,
}

/// <summary>
/// None is the last member (5), not 0, so a default-initialized field of this type holds Name
/// rather than None.
/// </summary>
public enum MainMenuUIModal
{
     Name,
     Share,
     Reset,
     Info,
     Quit,
     None
}

public enum GameUIComponent
{
     Lives,
     Scoreboard,

     Nuts,
     All
}

public enum JSONReadResult
{
     Valid,
     Missing,
     Invalid
}

public enum TimeStopType
{
     None,
     Powerup,
     Pills,
}

public enum AuthenticationResult
{
     Complete,
     ScoreSharing,
     Name
}

public enum PurchaseResult
{
     Success,
     Coins,
     Lives,
     Unknown
}

public enum ArrowType
{
     Hidden,
     Static,
     Bound
}

public enum UpgradeCategory
{
     Life,
     Clock,
     Skull,
     Coins,
     Walls,
     Puddles,
     Explosion,
     Slingshot,
     General,
     Count
}

public enum UpgradeRarity
{
     Common,
     Uncommon,
     Rare,
     Count
}

public enum ReleaseType
{
     None,
     Alpha,
     Beta,
     Published
}

public enum ButtonUIPrompt
{
     Never,
     Indicator,
     Always
}
