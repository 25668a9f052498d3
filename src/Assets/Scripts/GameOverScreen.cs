/*
 * Shows the end screen with a win or loss line, and later adds a second line once the result has
 * been processed.
 */
using TMPro;
using UnityEngine;

public class GameOverScreen : MonoBehaviour
{
    public TMP_Text resultText;
    public TMP_Text processedText;

    public void Show(bool isWinner)
    {
        gameObject.SetActive(true);
        resultText.text = isWinner ? "You win!" : "You lose!";
    }

    public void Processed()
    {
        processedText.text = "Game processed";
    }
}
