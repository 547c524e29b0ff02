/*
 * Scene component holding the achievement definitions, set in the inspector in AchievementType
 * order. The main menu hands them to Platform, which builds the achievements from them.
 */
using UnityEngine;

public class AchievementConfig : MonoBehaviour {
    [Header("Achievements")]
    public AchievementDefinition[] achievements;
}
