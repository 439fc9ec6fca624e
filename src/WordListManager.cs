/*
 * Holds the word dictionary in static lookup tables and answers word checks for the game.
 * LoadWordDictionaryNew must run first. It points the explicit-word set at the built-in list,
 * fills maps from word to score, word to 1-based index and index to word, and collects a list of
 * good words. IsCommonWord, CheckIfWordPlayable, CheckIfExplicitWord and GetWordId lowercase their
 * input first, so they find only words the dictionary stores in lowercase. Playable words are
 * those that are in the dictionary and not in the explicit set.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using System.Linq;


public static class WordListManager
{
    /// <summary>
    /// This is only the initial capacity of each map, not a limit; more words still load.
    /// </summary>
    const int MAX_WORDS = 100000;
    const string FILE_WORD_LIST = "dictionary.txt";
    /// <summary>
    /// Scores must be strictly above this value: 111 counts as common, 110 does not.
    /// </summary>
    const int MIN_COMMON_WORD_SCORE = 110;
    const string EXPLICIT_WORDS_ASSET_NAME = "explicitWords";
    /// <summary>
    /// Keys run from 1 to the number of words, so index 0 and negative indices are never present.
    /// </summary>
    private static Dictionary<int, string> indexWordDictMap;
    private static Dictionary<string, int> wordScoreDictMap;
    private static Dictionary<string, int> wordIndexDictMap;

    private static HashSet<string> prefixes;
    private static List<string> goodWords;
    /// <summary>
    /// Returns the list itself, so callers share the loaded instance.
    /// </summary>
    public static List<string> GoodWords { get { return goodWords; } }

    private static HashSet<string> explicitWords;

    /// <summary>
    /// Exposes the live score map; it is null until a dictionary is loaded.
    /// </summary>
    public static Dictionary<string, int> ScoreDictMap { get { return wordScoreDictMap; } }
    private static bool dictionaryLoaded = false;

    public static bool IsCommonWord(string word)
    {
        word = word.ToLower();
        // A word missing from the map keeps score 0, so it is never common.
        int score = 0;
        if (wordScoreDictMap.ContainsKey(word))
        {
            score = wordScoreDictMap[word];
        }
        return score > MIN_COMMON_WORD_SCORE;
    }

    static StringListScriptableObject ExplicitWordsScriptableObject
    {
        // Loads the asset named by EXPLICIT_WORDS_ASSET_NAME on every read and casts it, so a
        // result of another type throws InvalidCastException.
        get
        {
            StringListScriptableObject listObj = null;
            listObj = (StringListScriptableObject)WordOnAssetLoader.LoadAsset(listObj, PSAssetLoader.AssetTypes.ASSET_TYPE_SCRIPTABLEOBJECT, EXPLICIT_WORDS_ASSET_NAME, null);
            return listObj;
        }
    }

    public static void LoadWordDictionaryNew(DictionaryScriptableObject dictionary)
    {
        // Every load builds new maps, so a second call replaces everything from the previous
        // dictionary.
        wordScoreDictMap = new Dictionary<string, int>(MAX_WORDS);
        indexWordDictMap = new Dictionary<int, string>(MAX_WORDS);
        wordIndexDictMap = new Dictionary<string, int>(MAX_WORDS);
        {
            // The explicit set must be in place before the loop, because the loop tests each word
            // against it.
            LoadExplicitWordsList();
        }
        goodWords = new List<string>();
        // dictionary.scores must be at least as long as dictionary.words. A duplicate word keeps the
        // last score and index but keeps its first index entry too.
        for (int i = 0; i < dictionary.words.Length; i++)
        {
            // Each index is the word's position plus one, so the first word has index 1; this
            // keeps it apart from GetWordId's -1 for misses.
            indexWordDictMap[i + 1] = dictionary.words[i];
            wordScoreDictMap[dictionary.words[i]] = dictionary.scores[i];
            wordIndexDictMap[dictionary.words[i]] = i + 1;

            // Good words are 4 to 6 letters long, common and not explicit; for example, a 5-letter
            // word scored 120 qualifies, while a 7-letter word never does.
            if (dictionary.words[i].Length > 3 && dictionary.words[i].Length < 7 && dictionary.scores[i] > MIN_COMMON_WORD_SCORE
                && !explicitWords.Contains(dictionary.words[i]))
            {
                goodWords.Add(dictionary.words[i]);
            }
        }
        dictionaryLoaded = true;
    }

    /// <summary>
    /// Entries are matched by exact, case-sensitive text; callers that lowercase their input rely
    /// on these entries being lowercase.
    /// </summary>
    private static readonly HashSet<string> EXPLICIT_WORDS = new HashSet<string>
    {
        "anal",
        "anality",
        "anally",
        "antirape",
        "arse",
        "arses",
        "ass",
        "asses",
        "asshole",
        "assholes",
        "asslike",
        "badass",
        "badassed",
        "badasses",
        "bastard",
        "bastardies",
        "bastardise",
        "bastardised",
        "bastardises",
        "bastardising",
        "bastardization",
        "bastardizations",
        "bastardize",
        "bastardized",
        "bastardizes",
        "bastardizing",
        "bastardly",
        "bastards",
        "bastardy",
        "bitch",
        "bitched",
        "bitcheries",
        "bitchery",
        "bitchier",
        "bitchiest",
        "bitchily",
        "bitchiness",
        "bitchinesses",
        "bitching",
        "bitchy",
        "blowjob",
        "blowjobs",
        "bollocks",
        "boner",
        "boners",
        "boob",
        "boobed",
        "boobie",
        "boobies",
        "boobing",
        "boobish",
        "boobs",
        "booby",
        "brothel",
        "brothels",
        "bugger",
        "buggered",
        "buggeries",
        "buggering",
        "buggers",
        "buggery",
        "bullshit",
        "bullshits",
        "bullshitted",
        "bullshitting",
        "bum",
        "bums",
        "cassino",
        "cassinos",
        "cock",
        "cockier",
        "cockiest",
        "cockily",
        "cockiness",
        "cockinesses",
        "cocking",
        "cockish",
        "cocks",
        "cocksucker",
        "cocksuckers",
        "cocky",
        "crap",
        "crapped",
        "crapping",
        "craps",
        "cuckold",
        "cuckolded",
        "cuckolding",
        "cuckoldries",
        "cuckoldry",
        "cuckolds",
        "cum",
        "cunt",
        "cunts",
        "dick",
        "dicking",
        "dicks",
        "dicky",
        "dildo",
        "dildoe",
        "dildoes",
        "dildos",
        "fuck",
        "fucked",
        "fucker",
        "fuckers",
        "fucking",
        "fucks",
        "fuckup",
        "fuckups",
        "jackass",
        "jackasseries",
        "jackassery",
        "jackasses",
        "motherfucker",
        "motherfuckers",
        "motherfucking",
        "nigger",
        "niggers",
        "outbitch",
        "outbitched",
        "outbitches",
        "outbitching",
        "penis",
        "penises",
        "poppycock",
        "poppycocks",
        "preanal",
        "prick",
        "pricked",
        "rape",
        "raped",
        "raper",
        "rapers",
        "rapes",
        "shitty",
        "slut",
        "sluts",
        "sluttier",
        "sluttiest",
        "sluttish",
        "sluttishly",
        "sluttishness",
        "sluttishnesses",
        "slutty",
        "suck",
        "sucked",
        "sucker",
        "suckered",
        "suckering",
        "suckers",
        "sucks",
        "superbitch",
        "superbitches",
        "turd",
        "turds",
        "whored",
        "whoredom",
        "whoredoms",
        "whorehouse",
        "whorehouses",
        "whoremaster",
        "whoremasters",
        "whoremonger",
        "whoremongers",
        "whores",
        "whoreson",
        "whoresons",
        "whoring",
        "whorish",
        "arsed",
        "arsehole",
        "arseholes",
        "bewhore",
        "bewhored",
        "bewhores",
        "bewhoring",
        "bitchfest",
        "bitchfests",
        "blowie",
        "blowies",
        "bollock",
        "bollocked",
        "bollocking",
        "bollockings",
        "bollocksed",
        "bollockses",
        "bollocksing",
        "boobhead",
        "boobheads",
        "bullshitter",
        "bullshitters",
        "cockteaser",
        "cockteasers",
        "dumbshit",
        "dumbshits",
        "fuckings",
        "fuckwit",
        "fuckwits",
        "headfuck",
        "headfucks",
        "mindfuck",
        "mindfucks",
        "niger",
        "nigers",
        "niggerdom",
        "niggerdoms",
        "niggered",
        "niggerhead",
        "niggerheads",
        "niggering",
        "niggerish",
        "niggerism",
        "niggerisms",
        "niggerling",
        "niggerlings",
        "niggery",
        "nincom",
        "nincoms",
        "nincum",
        "nincums",
        "shithole",
        "shitholes",
        "shiting",
        "shittily",
        "shittiness",
        "slutch",
        "slutches",
        "slutchier",
        "slutchiest",
        "slutchy",
        "slutteries",
        "sluttery",
        "smartarse",
        "smartarsed",
        "smartarses",
        "sonofabitch",
        "starfucker",
        "starfuckers",
        "starfucking",
        "starfuckings",
        "tightass",
        "tightassed",
        "tightasses",
        "whoremasteries",
        "whoremasterly",
        "whoremastery",
        "whoremistress",
        "whoremistresses",
        "whoremongeries",
        "whoremongery",
        "whorishness"
    };

    private static void LoadExplicitWordsList()
    {
        // The set is assigned by reference, so explicitWords and EXPLICIT_WORDS are the same set.
        explicitWords = EXPLICIT_WORDS;
    }

    public static string GetWordForIndex(int index)
    {
        // Unknown indices, including 0, give an empty string rather than null.
        string word = "";
        if (indexWordDictMap.ContainsKey(index))
        {
            word = indexWordDictMap[index];
        }
        return word;
    }

    static bool ContainsKey(string key)
    {
        // The lookup is case-sensitive; GetWordId lowercases the word before calling this.
        if (wordIndexDictMap.ContainsKey(key))
        {
            return true;
        }
        return false;
    }

    public static bool CheckIfWordPlayable(string word)
    {
        word = word.ToLower();
        // A dictionary word that is also explicit is rejected.
        if (wordIndexDictMap.ContainsKey(word) && !explicitWords.Contains(word))
        {
            return true;
        }
        return false;
    }

    public static List<string> GetDictionaryList()
    {
        // Returns a new list of all dictionary words; changing it does not affect the maps.
        return wordIndexDictMap.Keys.ToList<string>();
    }

    public static bool CheckIfExplicitWord(string word)
    {
        word = word.ToLower();
        // explicitWords is set only by LoadWordDictionaryNew, so this needs the dictionary to be
        // loaded first.
        return explicitWords.Contains(word);
    }

    public static int GetWordId(string word)
    {
        word = word.ToLower();
        // -1 means not found, since real ids start at 1.
        int index = -1;
        if (ContainsKey(word))
        {
            index = wordIndexDictMap[word];
        }
        return index;
    }

    public static bool ContainsKeyAsPrefix(string key)
    {
        if (key is null)
        {
            throw new ArgumentNullException(nameof(key));
        }

        // This is an exact, case-sensitive lookup; unlike the word checks, the key is not
        // lowercased here.
        if (prefixes.Contains(key))
        {
            return true;
        }
        return false;
    }
}
