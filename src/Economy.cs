/*
 * Keeps the player's coin balance as a base value plus pending local increments and decrements.
 * Changes made while a sync is running go into separate temp counters. The base and committed
 * counters are saved to JSON, and the temp counters are added by their own method. When the server
 * reply arrives, the base is replaced with the server value and the pending counters are folded
 * down. All counters are static, so every Economy object shares them.
 */
using UnityEngine;

public class Economy
{
   public static Economy instance;
   private const string COINS = "csh";
   private const string COINS_INCREMENT = "cshi";
   //temp variables store local coin increments and decrements made while a sync is in progress
   private const string COINS_INCREMENT_TEMP = "cshit";
   private const string COINS_DECREMENT = "cshd";
   private const string COINS_DECREMENT_TEMP = "cshdt";
   public const int INITIAL_COIN_GRANT = 100;


   /// <summary>
   /// Creates the shared object on first access and loads the IAP info that the Coins setter uses
   /// for its cap. Coins can only be set after Instance has been read once.
   /// </summary>
   public static Economy Instance
   {
      get
      {
         if (instance == null)
         {
            instance = new Economy();
            iapScriptableObject = WordOnAssetLoader.instance.IAPManagerInfoScriptableObject;
         }
         return instance;
      }
   }

   private static int coins = 0;
   public int Coins
   {
      get
      {
         return coins;
      }
      set
      {
         coins = value;
         // Caps the base value, for example a value of 5000 with a maximum of 3000 is stored as
         // 3000.
         if (coins > iapScriptableObject.COIN_MAX_VALUE)
         {
            coins = iapScriptableObject.COIN_MAX_VALUE;
         }
      }
   }

   private static int coinsIncrement = 0;
   private static int coinsDecrement = 0;

   private static int coinsIncrementTemp = 0;
   private static int coinsDecrementTemp = 0;

   public int TotalCoins
   {
      get
      {
         // The balance the player sees, for example 100 + 20 − 5 + 10 − 0 = 125.
         return coins + coinsIncrement - coinsDecrement + coinsIncrementTemp - coinsDecrementTemp;
      }
   }


   public int CoinsIncrement
   {
      get
      {
         return coinsIncrement;
      }
      set
      {
         coinsIncrement = value;
      }
   }

   public int CoinsDecrement
   {
      get
      {
         return coinsDecrement;
      }
      set
      {
         coinsDecrement = value;
      }
   }

   public int CoinsDecrementTemp
   {
      get
      {
         return coinsDecrementTemp;
      }
      set
      {
         coinsDecrementTemp = value;
      }
   }

   public int CoinsIncrementTemp
   {
      get
      {
         return coinsIncrementTemp;
      }
      set
      {
         coinsIncrementTemp = value;
      }
   }

   public static IAPMangerInfo iapScriptableObject;

   public void AddCoins(int coinsToAdd)
   {

      // During a sync the change goes to the temp counter, so reconciling the committed counters
      // against the server reply can't drop it.
      if (Game.GameInstance.IsSyncinProgress)
      {
         //sent to add in temp fields since we dont want to risk overriding a newer val in current coins
         CoinsIncrementTemp += coinsToAdd;
      }
      else
      {
         CoinsIncrement += coinsToAdd;
      }

      // Every change is saved locally and a server sync is requested straight away.
      PSGameUtil.RequestSaveContent(Game.GameInstance, false);
      PSGameUtil.RequestedSyncToServer(Game.GameInstance);
   }

   public void SubtractCoins(int coinsToSubtract)
   {

      if (Game.GameInstance.IsSyncinProgress)
      {
         CoinsDecrementTemp += coinsToSubtract;
      }
      else
      {
         CoinsDecrement += coinsToSubtract;
      }

      PSGameUtil.RequestSaveContent(Game.GameInstance, false);
      PSGameUtil.RequestedSyncToServer(Game.GameInstance);
   }

   /// <summary>
   /// The temp counters are left untouched here, and the callers clear or promote them.
   /// </summary>
   private void ResetCoinIncrementDecrement()
   {
      coinsDecrement = 0;
      coinsIncrement = 0;
   }

   //adds incr and decr temp fields to jobj since they are stored separately
   //and only when local coins are modified during sync
   public JSONObject AddTempEconomyFields(JSONObject jobj)
   {
      jobj.AddField(COINS_DECREMENT_TEMP, CoinsDecrementTemp.ToString());
      jobj.AddField(COINS_INCREMENT_TEMP, CoinsIncrementTemp.ToString());

      return jobj;
   }
   //coins is the default amount of coins
   public JSONObject AddEconomyFields(JSONObject jobj)
   {
      jobj.AddField(COINS, Coins.ToString());
      jobj.AddField(COINS_INCREMENT, CoinsIncrement.ToString());
      jobj.AddField(COINS_DECREMENT, CoinsDecrement.ToString());

      return jobj;
   }

   public void RecieveDataOnLoad(JSONObject obj)
   {

      // Data without the coins key leaves every counter as it is.
      if (obj.HasField(COINS))
      {
         // These parse into the static fields directly and so skip the Coins cap; a value that
         // fails to parse becomes 0.
         int.TryParse(obj.GetField(COINS).str, out coins);
         int.TryParse(obj.GetField(COINS_INCREMENT).str, out coinsIncrement);
         int.TryParse(obj.GetField(COINS_DECREMENT).str, out coinsDecrement);

         int.TryParse(obj.GetField(COINS_DECREMENT_TEMP).str, out coinsDecrementTemp);
         int.TryParse(obj.GetField(COINS_INCREMENT_TEMP).str, out coinsIncrementTemp);
      }
   }

   public void RecieveDataFromServer(JSONObject obj)
   {
      if (obj.HasField(COINS))
      {
         // The server sends coins as a number, while local saves store strings.
         int serverCoins = (int)obj.GetField(COINS).i;
         // If the server already reflects every pending change, for example 125 against a local
         // total of 125, all counters are cleared and the balance stays 125.
         if (serverCoins == (Coins + CoinsIncrement - CoinsDecrement + CoinsIncrementTemp - CoinsDecrementTemp))
         {
            Coins = serverCoins;
            ResetCoinIncrementDecrement();
            CoinsDecrementTemp = 0;
            CoinsIncrementTemp = 0;
         }
         else
         {
            // Otherwise the server value is taken as the new base, committed changes are treated
            // as applied, and the temp changes become the new pending ones. For example, base 100,
            // increment 20, decrement 5, temp increment 10 and a server reply of 115 give base 115
            // and increment 10, so the total stays 125.
            Coins = serverCoins;
            ResetCoinIncrementDecrement();
            CoinsDecrement = CoinsDecrementTemp;
            CoinsIncrement = CoinsIncrementTemp;

            CoinsDecrementTemp = 0;
            CoinsIncrementTemp = 0;
         }
      }
   }
}
