/*
 * Spawns coins and keeps the player's coin total in PlayerPrefs. A coin rain drops a batch of
 * moving coins and counts them as collected or missed until all are resolved. Half a second later
 * it reports the result to GameManager. A random coin appears beside the player, at most one at a
 * time, and the static methods read and write the saved total directly.
 */
using System;
using UnityEngine;

public class CoinManager : MonoBehaviour
{
    public Player player;
    public GameManager gameManager;
    
    [Space(10)]
    public GameObject coinPrefab;
    
    readonly float CoinRainY = 4;
    readonly int baseCoinRainSize = 15;
    readonly float baseCoinSpeed = 4;
    /// <summary>
    /// Only SpawnCoinRain resets these counters, so they still hold the last rain's counts after it
    /// ends.
    /// </summary>
    int coinRainSize, rainCoinsCollected, rainCoinsMissed;
    [NonSerialized]
    public bool randomCoinExists;

    private void Start()
    {
        TestManager testManager = TestManager.Instance;
        
        if (testManager.ChangeCoins)
        {
            // Whenever ChangeCoins is set, this overwrites the saved total on start, without
            // checking isInTestMode.
            SetCoins(testManager.coins);
        }
    }
    
    public void CollectCoin(bool isRainCoin)
    {
        EarnCoins(1);
        gameManager.mainUI.UpdateCoinsText();
        
        if (isRainCoin)
        {
            rainCoinsCollected++;
            CheckForCoinRainCompletion();
        }
        else
        {
            AnalyticsManager.CollectedRandomDropCoin();
            randomCoinExists = false;
        }
    }

    public void MissCoin()
    {
        rainCoinsMissed++;
        CheckForCoinRainCompletion();
    }

    void CheckForCoinRainCompletion()
    {
        // The rain is complete once every coin has been collected or missed. EndCoinRain then
        // reports a perfect rain when no coin was missed.
        if (rainCoinsCollected + rainCoinsMissed >= coinRainSize)
        {
            AnalyticsManager.CollectedCoinRain(rainCoinsCollected);

            Invoke(nameof(EndCoinRain), 0.5f);
        }
    }

    void EndCoinRain()
    {
        gameManager.EndCoinRain(rainCoinsCollected, rainCoinsMissed == 0);
    }

    public void SpawnCoinRain()
    {
        rainCoinsCollected = 0;
        rainCoinsMissed = 0;

        // Rounded up: a multiplier of 1.5 gives 22.5, so 23 coins.
        coinRainSize = Mathf.CeilToInt(baseCoinRainSize * player.extraCoinMultiplier);
        // Range(0,9) yields 0 to 8, so widthScale is one of 1.0, 1.1 and so on up to 1.8. Wider
        // rains fall faster and start higher.
        float widthScale = Mathf.Lerp(1f, 1.8f, UnityEngine.Random.Range(0,9) / 8f);
        float speed = baseCoinSpeed * widthScale;
        float yOffset = CoinRainY + 3f * widthScale;
        
        int maxXOffset = Mathf.CeilToInt(coinRainSize / 5f); //to prevent 1 coin seemingly missing
        int offsetCounter = 0;
        
        for (int i = 0; i < coinRainSize; i++)
        {
            // After the first coin, each coin has a 20% chance to add a one-row gap, capped at
            // ceil(size/5) gaps, for example 3 gaps for 15 coins.
            if (i != 0 && offsetCounter < maxXOffset && UnityEngine.Random.value < 0.2f)
                offsetCounter++;
            
            // Columns -3 to 3 place x between -2.25 and 2.25.
            int xPos = UnityEngine.Random.Range(-3,4);
            SpawnCoin(new Vector2(xPos * 0.75f, (i+offsetCounter) * 0.75f * widthScale + yOffset), true, speed);
        }
    }

    public void DropRandomCoin()
    {
        if (randomCoinExists)
            return;
        
        randomCoinExists = true;
        
        // Puts the coin on the side opposite the player: a player at x 1 gets a coin between x
        // -2.5 and -1.8, and a player at x 0 gets one on the right.
        int mod = player.transform.position.x > 0 ? -1 : 1;
        float xPos = UnityEngine.Random.Range(1.8f, 2.5f) * mod;
        
        AudioManager.Instance.PlayButton(4);
        SpawnCoin(new Vector2(xPos, player.transform.position.y));
    }

    public int GetCoinsCollectedThisLevel()
    {
        return rainCoinsCollected;
    }

    void SpawnCoin(Vector2 position, bool isMobile = false, float speed = 0)
    {
        GameObject coinGameObject = Instantiate(coinPrefab);
        coinGameObject.transform.position = position;
        Coin coin = coinGameObject.GetComponent<Coin>();
        coin.coinManager = this;
        coin.isMobile = isMobile;
        coin.speed = speed;
    }
    
    public static void EarnCoins(int earnedCoins)
    {
        int newCoinTotal = GetCoins();

        newCoinTotal += earnedCoins;
        
        SetCoins(newCoinTotal);
    }
    
    public static void SpendCoins(int spentCoins)
    {
        int newCoinTotal = GetCoins();

        // Nothing here checks affordability; CanAfford is a separate call.
        newCoinTotal -= spentCoins;

        SetCoins(newCoinTotal);
    }

    public static bool CanAfford(int coins)
    {
        return coins <= GetCoins();
    }

    public static int GetCoins()
    {
        // A total of 10 is returned when nothing has been saved yet.
        return PlayerPrefs.GetInt("coins", 10);
    }
    
    public static void SetCoins(int coins)
    {
        PlayerPrefs.SetInt("coins", coins);
        PlayerPrefs.Save();
    }
}
