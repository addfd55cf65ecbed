using UnityEngine;

public class ThrowInputController : MonoBehaviour
{
    public GameManager gameManager;
    public ThrowUI throwUI;
    public Player player;

    private bool isCharging;

    private float charge;
    private float chargeIncrement;
    private float inputLockTime;

    private int chargeDirectionSign = 1;

    // Update is called once per frame
    void Update()
    {
        if(gameManager.gameState != GameState.Ongoing)
        {
            return;
        }

        if(isCharging)
        {
            float chargeSpeedFactor = Mathf.Max(charge, 0.2f);
            charge += Time.deltaTime * chargeDirectionSign * chargeSpeedFactor * chargeIncrement;

            if (charge > 1f)
            {
                charge = 1;
                chargeDirectionSign = -1;
            }
            else if (charge < 0f)
            {
                charge = 0;
                chargeDirectionSign = 1;
            }

            bool clickedOnGameTable = Input.mousePosition.y < Screen.height * 0.84f;
            bool inputLocked = false;

            if(inputLockTime > 0f)
            {
                inputLocked = true;
                inputLockTime -= Time.deltaTime;
            }

            if (Input.GetMouseButtonDown(0) && clickedOnGameTable && !inputLocked)
            {
                isCharging = false;
                charge = Mathf.Min((int)(charge * 10f) / 10f + 0.1f, 1f);

                if(TestManager.Instance.allServesAreMax)
                {
                    charge = 1f;
                }

                if (charge < 1 && !gameManager.hasCorrectedAim)
                {
                    float correctFactor = Mathf.Lerp(2f, 1f, charge);
                    var level = gameManager.LevelNo;
                    if (level == 8 || level == 17)
                        correctFactor *= 3f;

                    if(!gameManager.achievementManager.hasUsedCorrectAim)
                        correctFactor = 100;

                    if (gameManager.player.chanceToCorrectAim * correctFactor > Random.value)
                    {
                        AchievementManager.IncrementCorrectAimCount();
                        gameManager.achievementManager.hasUsedCorrectAim = true;

                        gameManager.hasCorrectedAim = true;
                        throwUI.SelectCharge(charge);
                        Invoke("ShowSecondChance", 1);
                        return;
                    }
                }
                
                throwUI.SelectCharge(charge);
                player.Serve(charge);
            }
            else
            {
                throwUI.UpdateCharge(charge);
                player.UpdateCharge(charge);
            }
        }
        else
        {
            charge = 0;
        }
    }

    private void ShowSecondChance()
    {
        GameManager.Instance.mainUI.ShowAimMessage();
        AudioManager.Instance.PlayRicherPositive(2);

        Invoke("StartSecondChance", 1);
    }

    private void StartSecondChance()
    {
        StartCharging(3.5f);
    }

    public void StartCharging()
    {
        float increment = gameManager.LevelNo == 1 ? 3.5f : Random.Range(3.5f, 7f);
        StartCharging(increment);
    }

    private void StartCharging(float increment)
    {
        chargeIncrement = increment;
        inputLockTime = 0.2f;

        throwUI.StartCharge();

        isCharging = true;
    }
}
