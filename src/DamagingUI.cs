/*
 * A floating damage number. DealDamage sets its text and places it 40 pixels above the target's
 * screen point. After that it rises one unit every frame and destroys itself one second after
 * Start.
 */
using UnityEngine.UI;
using UnityEngine;

public class DamagingUI : MonoBehaviour
{
    [Header("Values")]
    private float additionValueUpovePlayer = 40;
    private float secondsToDestroy = 1;

    void Start()
    {
        Destroy(gameObject, secondsToDestroy);
    }

    void Update()
    {
        transform.position = transform.position + new Vector3(0, 1, 0);
    }

    public void DealDamage(int damage, Vector3 playerToDamagePosition, Camera observerCamera)
    {
        Vector3 screenPosition = observerCamera.WorldToScreenPoint(playerToDamagePosition);
        screenPosition.y += additionValueUpovePlayer;
        gameObject.transform.position = screenPosition;
        gameObject.GetComponent<Text>().text = damage.ToString();
    }
}
