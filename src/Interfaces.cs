/// <summary>
/// Declares the contracts other code implements: reading and writing through JSONReader and
/// JSONWriter, plus callbacks for completed authentication, scoreboard post and load outcomes, and
/// completed achievements.
/// </summary>
public interface IJSONReadable
{
     bool ReadJSON(JSONReader reader);
}

public interface IJSONWriteable
{
     bool ShouldWriteJSON();
     void WriteJSON(JSONWriter writer);
}

public interface IAuthenticationHandler
{
     void AuthenticationCompleted(Account account);
}

public interface IScoreboardHandler
{
     void ScoreboardPostFail();
     void ScoreboardPostSuccess(string mode, HighScore[] scores, int page);

     void ScoreboardLoadFail();
     void ScoreboardLoadSuccess(HighScore[] scores, int page);
}

public interface IAchievementHandler
{
     void AchievementCompleted(Achievement achievement);
}
