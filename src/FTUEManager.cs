/*
 * Records which first-time-user steps have been marked seen, as a name-to-flag map on a lazily
 * created singleton. Marking a name seen sets its flag and raises a server sync through the game
 * instance captured when the singleton was built. The map round-trips through a string of seen
 * names joined by colons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FTUEManager {
  private static FTUEManager instance;

  public Dictionary<string, bool> FtueSeen;

  public const string FTUE_SEEN = "ftue";
  public static FTUEManager Instance
  {
    get
    {
      if (instance == null) {
        instance = new FTUEManager();
      }
      return instance;
    }
  }

  private Game gameManager;
  public FTUEManager()
  {
    FtueSeen = new Dictionary<string, bool>();
    // Read only once, so if no game instance exists when Instance is first used, SetFTUEPlayed
    // only logs from then on.
    gameManager = Game.GameInstance;
  }

  public void SetFTUEPlayed(string ftueName)
  {
    if(gameManager == null) {
      PSGameUtil.LoggerError("SetFTUEPlayed", "No game instance");
    } else {
      if(FtueSeen.ContainsKey(ftueName)) {
        FtueSeen[ftueName] = true;
      } else {
        FtueSeen.Add(ftueName, true);
      }
      PSEngineEvents.RaiseSyncToServer(gameManager, true);
    }
  }

  public bool isFTUEPlayed(string ftueName)
  {
    if(FtueSeen.ContainsKey(ftueName)) {
      return FtueSeen[ftueName];
    }else
      return false;
  }

  /// <summary>
  /// Only names flagged true are written, each followed by a colon, so {intro: true, shop: false}
  /// encodes as "intro:".
  /// </summary>
  public string EncodeFTUESeenData() {
    string ftueString = "";

    if(FtueSeen == null || FtueSeen.Count <= 0)
      return ftueString;

    foreach(KeyValuePair<string, bool> ftue in FtueSeen)
    {
      if(ftue.Value) {
        ftueString += ftue.Key + ":";
      }
    }

    return ftueString;
  }

  /// <summary>
  /// Merges into the map: every listed name is set true, and no existing entry is cleared.
  /// </summary>
  public void DecodeFTUESeen(string ftueSeen) {
    if(String.IsNullOrEmpty(ftueSeen)) {
      return;
    }

    List<string> ftueList = ftueSeen.Split(':').ToList();
    try {
      foreach(string ftueName in ftueList) {
        if(FtueSeen.ContainsKey(ftueName)) {
          FtueSeen[ftueName] = true;
        } else {
          FtueSeen.Add(ftueName, true);
        }
      }
    }catch(System.Exception) {
      PSGameUtil.LoggerError("DecodeFTUESeen", "Error in decoding ftue seen");
    }
  }


}
