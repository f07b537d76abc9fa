/*
 * Holds one stage's saved progress and converts it to and from a string-keyed dictionary for
 * serialization.
 */
using System.Collections.Generic;

public class UserStage {
    public int stars;

    public bool unlocked;

    public int plays;

    public int score;

    public int expertStars;

    public static object FromDict(object obj) {
        var dict = obj as Dictionary<string, object>;
        // Input that is not a dictionary gives null. The first four keys are required, and the
        // dictionary indexer throws if any of them is missing. `expertStars` falls back to 0 when
        // absent.
        if (dict == null) {
            return null;
        }
        var data = new UserStage();
        // `Convert.ToInt32` accepts any convertible numeric type, such as long or double values
        // from parsed JSON.
        data.stars = System.Convert.ToInt32(dict["stars"]);
        data.unlocked = (bool) dict["unlocked"];
        data.plays = System.Convert.ToInt32(dict["plays"]);
        data.score = System.Convert.ToInt32(dict["score"]);
        data.expertStars = System.Convert.ToInt32(dict.ValueOrDefault("expertStars", 0));
        return data;
    }

    public static object ToDict(object obj) {
        // A null input passes the cast and returns null, while a non-`UserStage` object throws an
        // `InvalidCastException`.
        var data = (UserStage) obj;
        if (data == null) {
            return null;
        }
        var dict = new Dictionary<string, object>();
        dict.Add("stars", data.stars);
        dict.Add("unlocked", data.unlocked);
        dict.Add("plays", data.plays);
        dict.Add("score", data.score);
        dict.Add("expertStars", data.expertStars);
        return dict;
    }
}
