/*
 * Gives A/B experiment variants as static properties. Most properties ask ExperimentWrapper for
 * the variant index chosen for a named experiment, and some return a fixed index. The login-flow
 * flag instead rolls a local coin flip once and keeps the result in PlayerPrefs.
 */
using UnityEngine;

public class Experiments
{
    private static int GetExperimentVariant(string expName)
    {
        return ExperimentWrapper.GetChosenVariant(expName);
    }

    public const string EXP_FREE_SWAPS = "free_swaps";
    public const string EXP_TILE_DRAW_LOGIC = "tile_draw_logic";
    public const string SYTEZO_QC_AB = "qc_ab";
    public const string BOT_RESPONSE = "bot_response";
    public const string BOT_DIFFICULTY = "bot_difficulty";

    /// <summary>
    /// exp_name="", "control", "setting_2", "setting_3"
    /// </summary>
    public static int SocialQuest
    {
        get { return GetExperimentVariant(""); }
    }
    /// <summary>
    ///control", "setting_1", "setting_2", "setting_3"
    /// </summary>
    public static int CCPA
    {
        // Fixed variant, ExperimentWrapper is not asked.
        get { return 2; }
    }
    /// <summary>
    /// exp_name="free_swaps", "control", "setting_1", "setting_2"
    /// </summary>
    public static int FreeSwaps
    {
        get { return GetExperimentVariant(EXP_FREE_SWAPS); }
    }
    /// <summary>
    /// true:false
    /// </summary>
    public static bool WO_loginflow
    {
        get
        {
            // Once stored, the same answer is returned on every later read, with any positive
            // stored value meaning true.
            if (PlayerPrefs.HasKey("WO_loginflow"))
            {
                if (PlayerPrefs.GetInt("WO_loginflow") > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                bool loginFlow = false;
                // First read only: a roll below 50 turns the flow on, and the result is stored as
                // 1 or 0 so it never changes afterwards.
                int roll = PSUtil.getRandomIntInRange(0, 100);
                if (roll < 50)
                {
                    loginFlow = true;
                    PlayerPrefs.SetInt("WO_loginflow", 1);
                }
                else
                {
                    PlayerPrefs.SetInt("WO_loginflow", 0);
                }
                return loginFlow;


            }
        }
    }

    /// <summary>
    /// exp_name="tile_draw_logic", control,setting_1, setting_2, setting_3
    /// </summary>
    public static int TileDrawLogic
    {
        // Fixed variant, ExperimentWrapper is not asked.
        get { return 1; }
    }
    /// <summary>
    /// exp_name="qc_ab", "control", "setting_1", "treatment"
    /// </summary>
    public static int SYTEZOQuestVariant
    {
        get { return GetExperimentVariant(SYTEZO_QC_AB); }
    }
    /// <summary>
    /// exp_name="bot_response", "off", "control", "setting_1", "setting_2"
    /// </summary>
    public static int BotResponse
    {
        get { return GetExperimentVariant(BOT_RESPONSE); }
    }
    /// <summary>
    /// exp_name="bot_difficulty", "off", "control", "setting_1"
    /// </summary>
    public static int BotDifficulty
    {
        get { return GetExperimentVariant(BOT_DIFFICULTY); }
    }
}
