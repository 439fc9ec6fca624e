/*
 * Supplies tunable game settings that remote runtime strings, fetched through
 * RuntimeWrapper.GetRuntimeString, can override. Each static property reads its key on every
 * access and parses a non-empty value into a static backing field or dictionary. An empty string
 * leaves whatever was stored before, either the built-in default or the last override. List-style
 * keys separate entries with ':' and the parts of an entry with '#'. Parsing uses int.Parse and
 * Convert.ToInt32, so a malformed value throws from the getter, and a partly parsed dictionary
 * keeps the entries it had already replaced.
 */
using System;
using System.Collections.Generic;

public class Runtime : RuntimeWrapper
{
    /// <summary>
    /// Built-in defaults, returned until a runtime string overrides them. Once overridden, a field
    /// keeps the new value even if the key later reads empty.
    /// </summary>
    private static int onlineInterval = 5;
    private static int botOnlinePercentage = 50;
    private static int bm_score_bucket = 5;
    /// <summary>
    /// A pair of values, replaced as a whole by a string such as "3:4".
    /// </summary>
    private static int[] bot_level_change = new int[] {2, 2};
    private static int botTimeOutInMinutes = 4320;
    
    /// <summary>
    /// Public and mutable, so code can read the field directly and skip the override that
    /// BotDifficultyTuningControl applies. It starts with the same values as bot_difficulty_tuning,
    /// but the two are overridden from different keys.
    /// </summary>
    public static Dictionary<Game.LEVEL, int[]> bot_difficulty_tuning_control = new Dictionary<Game.LEVEL, int[]>()
    {
        {Game.LEVEL.LEVEL1, new[] {60, 100, 10}},
        {Game.LEVEL.LEVEL2, new[] {70, 120, 20}},
        {Game.LEVEL.LEVEL3, new[] {70, 150, 40}},
        {Game.LEVEL.LEVEL4, new[] {80, 170, 60}},
        {Game.LEVEL.LEVEL5, new[] {80, 250, 80}}
    };

    public static Dictionary<Game.LEVEL, int[]> bot_difficulty_tuning = new Dictionary<Game.LEVEL, int[]>()
    {
        {Game.LEVEL.LEVEL1, new[] {60, 100, 10}},
        {Game.LEVEL.LEVEL2, new[] {70, 120, 20}},
        {Game.LEVEL.LEVEL3, new[] {70, 150, 40}},
        {Game.LEVEL.LEVEL4, new[] {80, 170, 60}},
        {Game.LEVEL.LEVEL5, new[] {80, 250, 80}}
    };

    /// <summary>
    /// Starts with the same values as botResponseRate, but the two are overridden from separate
    /// keys by separate properties.
    /// </summary>
    public static Dictionary<MultiPlayerGame.BotGameType, int[]> botResponseRateControl =
        new Dictionary<MultiPlayerGame.BotGameType, int[]>()
        {
            {MultiPlayerGame.BotGameType.BOT_INSTANT, new int[2] {0, 0}},
            {MultiPlayerGame.BotGameType.BOT_SHORT, new int[2] {2, 5}},
            {MultiPlayerGame.BotGameType.BOT_LONG, new int[2] {2, 24}}
        };

    public static Dictionary<MultiPlayerGame.BotGameType, int[]> botResponseRate =
        new Dictionary<MultiPlayerGame.BotGameType, int[]>()
        {
            {MultiPlayerGame.BotGameType.BOT_INSTANT, new int[2] {0, 0}},
            {MultiPlayerGame.BotGameType.BOT_SHORT, new int[2] {2, 5}},
            {MultiPlayerGame.BotGameType.BOT_LONG, new int[2] {2, 24}}
        };

    /// <summary>
    /// Percentages per bot game type, and the defaults add up to 100.
    /// </summary>
    public static Dictionary<MultiPlayerGame.BotGameType, int> botProbability =
        new Dictionary<MultiPlayerGame.BotGameType, int>()
        {
            {MultiPlayerGame.BotGameType.BOT_INSTANT, 50},
            {MultiPlayerGame.BotGameType.BOT_SHORT, 40},
            {MultiPlayerGame.BotGameType.BOT_LONG, 10}
        };

    public static int OnlineInterval
    {
        get
        {
            string onlineIntervalVal = GetRuntimeString("onlineInterval");
            // For example, a runtime value of "10" makes OnlineInterval 10, which
            // ProfileData.IsOnline multiplies by SECONDS_IN_MINUTES. A non-numeric value makes
            // Convert.ToInt32 throw.
            if (onlineIntervalVal != "")
            {
                onlineInterval = Convert.ToInt32(onlineIntervalVal);
            }

            return onlineInterval;
        }
    }

    public static int BotOnlinePercentage
    {
        get
        {
            string onlineBots = GetRuntimeString("online_bots");
            if (onlineBots != "")
            {
                botOnlinePercentage = Convert.ToInt32(onlineBots);
            }

            return botOnlinePercentage;
        }
    }

    public static int BmScoreBucket
    {
        get
        {
            string bm_score_bucket_val = GetRuntimeString("bm_score_bucket");
            if (bm_score_bucket_val != "")
            {
                bm_score_bucket = Convert.ToInt32(bm_score_bucket_val);
            }

            return bm_score_bucket;
        }
    }

    public static int[] Bot_level_change
    {
        get
        {
            string bot_level = Runtime.GetRuntimeString("bot_level_change");
            if (bot_level != "")
            {
                // Expects "first:second". A value without ':' throws IndexOutOfRangeException, and
                // any tokens after the second are ignored.
                string[] levelToken = bot_level.Split(':');
                bot_level_change = new int[2]
                    {int.Parse(levelToken[0]), int.Parse(levelToken[1])};
            }

            return bot_level_change;
        }
    }

    public static Dictionary<Game.LEVEL, int[]> BotDifficultyTuningControl
    {
        get
        {
            string botDifficultyTuneControl = GetRuntimeString("bot_difficulty_control");
            if (botDifficultyTuneControl != "")
            {
                // The format is one "a#b#c" group per level, separated by ':', for example
                // "50#90#5:60#110#15". Group n, counting from 0, is stored under the Game.LEVEL
                // whose numeric value is n, so groups must follow the enum's numeric order. A
                // shorter string updates only the first levels, and extra groups add keys beyond
                // the named ones.
                string[] botLevelTune = botDifficultyTuneControl.Split(':');
                int index = 0;
                foreach (string botLevel in botLevelTune)
                {
                    string[] tuneSplit = botLevel.Split('#');
                    Game.LEVEL level = (Game.LEVEL) index;
                    bot_difficulty_tuning_control[level] = new[]
                        {int.Parse(tuneSplit[0]), int.Parse(tuneSplit[1]), int.Parse(tuneSplit[2])};
                    index++;
                }
            }

            return bot_difficulty_tuning_control;
        }
    }

    public static Dictionary<Game.LEVEL, int[]> BotDifficultyTuning
    {
        get
        {
            // Same format and mapping as BotDifficultyTuningControl, but read from its own key
            // into the separate dictionary.
            string botDifficultyTune = GetRuntimeString("bot_difficulty_var1");
            if (botDifficultyTune != "")
            {
                string[] botLevelTune = botDifficultyTune.Split(':');
                int index = 0;
                foreach (string botLevel in botLevelTune)
                {
                    string[] tuneSplit = botLevel.Split('#');
                    Game.LEVEL level = (Game.LEVEL) index;
                    bot_difficulty_tuning[level] = new[]
                        {int.Parse(tuneSplit[0]), int.Parse(tuneSplit[1]), int.Parse(tuneSplit[2])};
                    index++;
                }
            }

            return bot_difficulty_tuning;
        }
    }

    public static Dictionary<MultiPlayerGame.BotGameType, int[]> BotResponseRateControl
    {
        get
        {
            string bot_resp_rates = GetRuntimeString("bot_resp_rate_control");
            if (bot_resp_rates != "")
            {
                // Needs at least three ':' groups of "x#y", mapped in order to BOT_INSTANT,
                // BOT_SHORT and BOT_LONG, for example "0#0:1#3:2#12". Fewer groups throw after the
                // earlier types have already been replaced.
                string[] rateToken = bot_resp_rates.Split(':');
                string[] botInstant = rateToken[0].Split('#');
                botResponseRateControl[MultiPlayerGame.BotGameType.BOT_INSTANT] = new int[2]
                    {int.Parse(botInstant[0]), int.Parse(botInstant[1])};
                string[] botShort = rateToken[1].Split('#');
                botResponseRateControl[MultiPlayerGame.BotGameType.BOT_SHORT] = new int[2]
                    {int.Parse(botShort[0]), int.Parse(botShort[1])};
                string[] botLong = rateToken[2].Split('#');
                botResponseRateControl[MultiPlayerGame.BotGameType.BOT_LONG] = new int[2]
                    {int.Parse(botLong[0]), int.Parse(botLong[1])};
            }

            return botResponseRateControl;
        }
    }

    public static Dictionary<MultiPlayerGame.BotGameType, int[]> BotResponseRate
    {
        get
        {
            // Same three-group layout as BotResponseRateControl, read from its own key into the
            // separate dictionary.
            string bot_resp_rates = GetRuntimeString("bot_resp_rate_var1");
            if (bot_resp_rates != "")
            {
                string[] rateToken = bot_resp_rates.Split(':');
                string[] botInstant = rateToken[0].Split('#');
                botResponseRate[MultiPlayerGame.BotGameType.BOT_INSTANT] = new int[2]
                    {int.Parse(botInstant[0]), int.Parse(botInstant[1])};
                string[] botShort = rateToken[1].Split('#');
                botResponseRate[MultiPlayerGame.BotGameType.BOT_SHORT] = new int[2]
                    {int.Parse(botShort[0]), int.Parse(botShort[1])};
                string[] botLong = rateToken[2].Split('#');
                botResponseRate[MultiPlayerGame.BotGameType.BOT_LONG] = new int[2]
                    {int.Parse(botLong[0]), int.Parse(botLong[1])};
            }

            return botResponseRate;
        }
    }

    public static Dictionary<MultiPlayerGame.BotGameType, int> BotProbability
    {
        get
        {
            string botProbabilityStr = GetRuntimeString("Bot_category_prob");
            if (botProbabilityStr != "")
            {
                // Entries are "TypeName#percent" joined by ':', for example
                // "BOT_INSTANT#60:BOT_LONG#40". Types that are not listed keep their earlier
                // value.
                var category_prob = botProbabilityStr.Split(':');
                foreach (var category in category_prob)
                {
                    var split = category.Split('#');
                    // When the name does not parse, TryParse sets its out value to the enum's zero
                    // value, so that entry's percentage is written under that type.
                    Enum.TryParse(split[0], out MultiPlayerGame.BotGameType botGameType);
                    var prob = int.Parse(split[1]);
                    if (botProbability.ContainsKey(botGameType))
                    {
                        botProbability[botGameType] = prob;
                    }
                    else
                    {
                        botProbability.Add(botGameType, prob);
                    }
                }
            }

            return botProbability;
        }
    }

    public static int BotTimeOutInMinutes
    {
        get
        {
            string botTimeout = GetRuntimeString("bot_timeout_in_minutes");
            if (botTimeout != "")
            {
                botTimeOutInMinutes = Convert.ToInt32(botTimeout);
            }

            return botTimeOutInMinutes;
        }
    }

    public static JSONObject SYTEZOQuestVersion
    {
        get
        {
            // Version is from 0 to 2
            // If there is some problem fetching the version
            // send the default value
            JSONObject versions = new JSONObject();
            // Each of the keys sytezo_qc_ab_0 to _2 falls back to 0 on its own when it is empty.
            for (int i = 0; i <= 2; i++)
            {
                String versionFromRt = RuntimeWrapper.GetRuntimeString("sytezo_qc_ab_" + i);
                // A non-empty but non-numeric value throws from int.Parse instead of falling back
                // to 0.
                if (!versionFromRt.Equals(""))
                    versions.AddField("sytezo_qc_ab_" + i, int.Parse(versionFromRt));
                else
                    versions.AddField("sytezo_qc_ab_" + i, 0);
            }

            return versions;
        }
    }

    public override void PostLoad()
    {
        base.PostLoad();
    }

    public static void PostSuccessfulSync()
    {
    }
}
