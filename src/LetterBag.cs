/*
 * Keeps one game's bag of letter tiles and builds the order in which they are drawn. The
 * constructor sets the letter scores for a round and copies the starting counts into a dictionary
 * that every draw then lowers. MakeLetterQueue returns a single string: a first rack shaped to
 * hold vowels and at most one special letter, followed by the rest of the bag, which is either
 * drawn in bucket-based racks from the shared tile-draw asset or drawn at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class LetterBag
{
    /// <summary>
    /// Entry i is the starting number of tiles for letters[i]; the counts are copied out into the
    /// occurrence map, so draws never change this shared array.
    /// </summary>
    private static readonly int[] LETTER_BAG = new int[]{10, 2, 2, 4, 12, 2, 3, 3, 9, 1, 1, 4, 2, 6, 7, 2, 1, 5, 5, 8, 5, 2, 2, 1, 2, 1};
    /// <summary>
    /// Static, so the first bag that is built fetches the tile-draw asset from the asset loader and
    /// later bags reuse it.
    /// </summary>
    public static TileDrawScriptableObject tileDrawScriptableObject;
    public string[] vowels = new string[] { "A", "E", "I", "O", "U" };
    public string[] specialLetters = new string[] { "J", "Q", "X", "Z" };
    public string[] letters = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
    /// <summary>
    /// Base score of letters[i], which the score map multiplies by the round number.
    /// </summary>
    public int[] letterScore = new int[] { 1, 3, 3, 2, 1, 4, 3, 4, 1, 10, 5, 1, 3, 2, 1, 3, 11, 1, 1, 1, 3, 4, 4, 8, 4, 11 };

    private Dictionary<string, int> letterScoreMap = new Dictionary<string, int>();
    private Dictionary<string, int> letterOccurenceMap = new Dictionary<string, int>();

    public LetterBag(int roundNo = -1)
    {
        MakeLetterScoreMap(roundNo);
        MakeLetterOccurenceMap(AssignNewLetterBag());

        if(tileDrawScriptableObject == null)
        {
            tileDrawScriptableObject = WordOnAssetLoader.instance.TileDrawScriptableObject;
        }
    }

    public Dictionary<string, int> LetterScoreMap
    {
        get
        {
            return letterScoreMap;
        }
    }

    public Dictionary<string, int> LetterOccurenceMap
    {
        get
        {
            return letterOccurenceMap;
        }
    }

    public string MakeLetterQueue()
    {
        int rand = 1;

        StringBuilder sb = new StringBuilder();

        if (rand == 1)
        {
            string rack = GetFirstRack();
            CheckIfAnyLetterIsMoreThan3Times(rack);
            sb.Append(rack);
        }

        // The first rack is drawn before the rest of the queue, so the rest draws from counts it
        // has already lowered.
        sb.Append(GetCompleteQueue());
        return sb.ToString();
    }

    /// <summary>
    /// Logs each distinct letter of the rack with its count: the first character is counted, then
    /// every copy of it is removed, until the string is empty; "AEA" logs A : 2 and then E : 1.
    /// </summary>
    private void CheckIfAnyLetterIsMoreThan3Times(string rack)
    {
        while(rack.Length > 0)
        {
            int count = 0;
            for(int i = 0; i < rack.Length; i++)
            {
                if(rack[0] == rack[i])
                {
                    count += 1;
                }
            }
            Debug.Log(rack[0] + " : "+count);
            rack = rack.Replace(rack[0].ToString(), string.Empty);
        }
    }

    private string GetCompleteQueue()
    {
        StringBuilder sb = new StringBuilder();

        if(Experiments.TileDrawLogic == 1)
        {
            StringBuilder letterBuilder = new StringBuilder();
            // With 95 tiles left, 95 / 7 gives 13 racks of three bucket draws each; integer
            // division drops the remainder, and those tiles join the leftovers.
            int totalTileCount = letterOccurenceMap.Values.Sum();
            int noOfRacksToBeFormed = totalTileCount / 7;

            for (int i = 0; i < noOfRacksToBeFormed; i++)
            {
                StringBuilder rackBuilder = new StringBuilder();
                int comboIndex = PSUtil.getRandomIntInRange(0, 1);
                for (int j = 0; j < 3; j++)
                {
                    letterBuilder = GetLetterFromBucket(tileDrawScriptableObject.combos[comboIndex].buckets[j]);
                    rackBuilder.Append(letterBuilder);
                    sb.Append(letterBuilder);
                }
            }


            List<string> leftOverLetters = new List<string>();
            // Whatever the racks did not take is expanded into one entry per remaining tile,
            // shuffled and appended, so every tile still in the bag ends up in the queue.
            foreach(KeyValuePair<string, int> keyValuePair in letterOccurenceMap)
            {
                if (keyValuePair.Value == 0)
                    continue;

                for (int i = 0; i < keyValuePair.Value; i++)
                {
                    leftOverLetters.Add(keyValuePair.Key);
                }
            }

            PSUtil.Shuffle(leftOverLetters);

            for(int i = 0; i < leftOverLetters.Count; i++)
            {
                sb.Append(leftOverLetters[i]);
            }
        }
        else
        {
            // Here the caller consumes each letter, because GetRandomLetter only checks the count
            // and does not lower it.
            int totalTileCount = letterOccurenceMap.Values.Sum();
            for (int i = 0; i < totalTileCount; i++)
            {
                string letter = GetRandomLetter();
                ConsumeLetterFromBag(letter);
                sb.Append(letter);
            }
        }

        return sb.ToString();
    }

    private StringBuilder GetLetterFromBucket(TileDrawScriptableObject.Bucket bucket)
    {
        StringBuilder sb = new StringBuilder();
        int maxLetterToBeDrawn = bucket.maxLetterToBeDrawn;
        // Each letter is listed once per remaining tile, so letters with more tiles are more
        // likely to be picked.
        List<string> allLettersInTheBucket = new List<string>();
        for (int i = 0; i < bucket.letters.Length; i++)//Bucket returns all the letter that it allocated for that bucket
        {
            string letter = bucket.letters[i];
            for (int j = 0; j < letterOccurenceMap[letter]; j++)
            {
                allLettersInTheBucket.Add(letter);
            }
        }

        PSUtil.Shuffle(allLettersInTheBucket);

        HashSet<int> triedIndices = new HashSet<int>();
        // Indices are drawn without repeats. The loop stops when the quota is met or every index
        // has been tried, so an empty bucket draws nothing.
        while (maxLetterToBeDrawn > 0)
        {
            // The check comes before the next index is drawn, so the last untried index is still
            // taken.
            if(triedIndices.Count == allLettersInTheBucket.Count)
            {
                break;
            }
            int randomletterIndex = PSUtil.getRandomIntInRange(0, allLettersInTheBucket.Count);
            bool added = triedIndices.Add(randomletterIndex);
            if (!added)
            {
                continue;
            }
            string letter = allLettersInTheBucket[randomletterIndex];
            // A picked index whose letter has run out does not count toward the quota.
            if (CanConsumeLetter(letter))
            {
                sb.Append(letter);
                ConsumeLetterFromBag(letter);
                maxLetterToBeDrawn--;
            }
        }

        return sb;
    }

    private string GetFirstRack()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < 2; i++)
        {
            // A vowel with no tiles left is skipped rather than retried, so the rack can hold
            // fewer than two vowels.
            string letter = vowels[PSUtil.getRandomIntInRange(0, vowels.Length)];
            if (CanConsumeLetter(letter))
            {
                sb.Append(letter);
                ConsumeLetterFromBag(letter);
            }
        }

        bool hasSpecialLetter = false;
        int rand = PSUtil.getRandomIntInRange(0, 101);
        // An even random number adds one special letter and lowers the fill count from 5 to 4, so
        // when every pick succeeds the rack has 2 + 1 + 4 or 2 + 5 = 7 letters.
        hasSpecialLetter = ((rand % 2) == 0);

        int maxCharacterCount = hasSpecialLetter ? 4 : 5;

        if (hasSpecialLetter)
        {
            string letter = specialLetters[PSUtil.getRandomIntInRange(0, specialLetters.Length)];
            if (CanConsumeLetter(letter))
            {
                sb.Append(letter);
                ConsumeLetterFromBag(letter);
            }
        }

        // Each fill letter is checked against the rack built so far, so the special-letter and
        // two-copy limits also count earlier fill letters.
        for (int i = 0; i < maxCharacterCount; i++)
        {
            string currentString = sb.ToString();
            string randomLetter = GetRandomLetterForFirstRack(currentString);
            sb.Append(randomLetter);
            ConsumeLetterFromBag(randomLetter);
        }
        Debug.Log("First Rack is :" + sb.ToString());
        return sb.ToString();
    }

    private bool CanConsumeLetter(string letter)
    {
        return letterOccurenceMap[letter] > 0;
    }
    private void ConsumeLetterFromBag(string letter)
    {
        int currentCount = letterOccurenceMap[letter];
        currentCount--;
        letterOccurenceMap[letter] = currentCount;
    }
    /// <summary>
    /// Retries recursively until it picks a letter that is in stock, appears fewer than twice in
    /// the rack, and is not a special letter when the rack already holds one; the letter is not
    /// consumed here.
    /// </summary>
    public string GetRandomLetterForFirstRack(string rack)
    {
        bool shouldNotAppendSpecial = IsSpecialLetterAlreadyUsed(rack);
        string letter = letters[PSUtil.getRandomIntInRange(0, letters.Length)];
        if (shouldNotAppendSpecial == true && specialLetters.Contains(letter))
        {
            return GetRandomLetterForFirstRack(rack);
        }
        else if (GetLetterCountFromString(letter, rack) < 2 && CanConsumeLetter(letter))
        {
            return letter;
        }
        else
        {
            return GetRandomLetterForFirstRack(rack);
        }
    }
    private bool IsSpecialLetterAlreadyUsed(string rack)
    {
        for (int i = 0; i < rack.Length; i++)
        {
            if (specialLetters.Contains(rack[i].ToString()))
            {
                return true;
            }
        }
        return false;
    }
    private int GetLetterCountFromString(string letter, string rack)
    {
        int count = 0;
        // Empty pieces are kept, so a letter at either end or repeated still counts. With rack
        // "AEA", splitting on "A" gives "", "E" and "", giving 2.
        string[] pieces = rack.Split(new string[] { letter }, System.StringSplitOptions.None);
        count = pieces.Length - 1;
        return count;
    }

    public void MakeLetterScoreMap(int roundNo)
    {
        if (letters.Length != letterScore.Length)
        {
            Debug.LogError("Fix the issue.. something is wrong");
        }

        for (int i = 0; i < letters.Length; i++)
        {
            // Scores scale with the round number, so B, with a base score of 3, scores 6 in round
            // 2.
            letterScoreMap[letters[i]] = letterScore[i] * roundNo;
        }
    }
    public void MakeLetterOccurenceMap(int[] playerLetterBag)
    {
        if (letters.Length != letterScore.Length)
        {
            Debug.LogError("Fix the issue.. something is wrong");
        }

        for (int i = 0; i < letters.Length; i++)
        {
            // playerLetterBag is read at the same index as letters, so it needs at least 26
            // entries.
            letterOccurenceMap[letters[i]] = playerLetterBag[i];
        }
    }

    public int[] AssignNewLetterBag()
    {
        return LETTER_BAG;
    }

    public string GetRandomVowel()
    {
        string retLetter = vowels[PSUtil.getRandomIntInRange(0, vowels.Length)];

        // Unlike GetRandomLetter, this consumes the vowel it returns; when the chosen vowel is
        // out, it retries with another random pick.
        if (letterOccurenceMap[retLetter] > 0)
        {
            int count = letterOccurenceMap[retLetter];
            count = count - 1;
            letterOccurenceMap[retLetter] = count;
            return retLetter;
        }
        else
        {
            return GetRandomVowel();
        }
    }

    public string GetRandomLetter()
    {
        // Picks from all 26 letters whatever their counts and retries on one that has run out,
        // without consuming the letter it returns.
        string retLetter = letters[PSUtil.getRandomIntInRange(0, letters.Length)];

        if (CanConsumeLetter(retLetter))
        {
            return retLetter;
        }
        else
        {
            return GetRandomLetter();
        }
    }
}
