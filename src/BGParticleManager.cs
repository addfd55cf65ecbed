/*
 * Shows or hides the background particle systems. In test mode Start takes the choice from
 * TestManager's disableBGParticles; otherwise it uses the inspector value. UpdateBGParticlesOn
 * changes the choice later.
 */
using UnityEngine;

public class BGParticleManager : MonoBehaviour
{
    public ParticleSystem currentPlayerParticles, currentEnemyParticles, nextPlayerParticles, nextEnemyParticles;
    public bool bgParticlesOn = true;
    
    private void Start()
    {
        // A TestManager instance is needed in the scene even outside test mode.
        TestManager testManager = TestManager.Instance;
        
        if (testManager.isInTestMode)
        {
            bgParticlesOn = !testManager.disableBGParticles;
        }

        // Start only turns on the current pair and leaves the next pair as the scene set it,
        // whereas UpdateBGParticlesOn also turns the next pair off.
        if (bgParticlesOn)
        {
            currentPlayerParticles.gameObject.SetActive(true);
            currentEnemyParticles.gameObject.SetActive(true);
        }
        else
        {
            currentPlayerParticles.gameObject.SetActive(false);
            currentEnemyParticles.gameObject.SetActive(false);
            nextPlayerParticles.gameObject.SetActive(false);
            nextEnemyParticles.gameObject.SetActive(false);

        }
    }

    public void UpdateBGParticlesOn(bool on)
    {
        bgParticlesOn = on;
        if (bgParticlesOn)
        {
            currentPlayerParticles.gameObject.SetActive(true);
            currentEnemyParticles.gameObject.SetActive(true);
            nextPlayerParticles.gameObject.SetActive(false);
            nextEnemyParticles.gameObject.SetActive(false);
        }
        else
        {
            currentPlayerParticles.gameObject.SetActive(false);
            currentEnemyParticles.gameObject.SetActive(false);
            nextPlayerParticles.gameObject.SetActive(false);
            nextEnemyParticles.gameObject.SetActive(false);
        }
    }
}
