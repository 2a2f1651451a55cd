/*
 * Displays a game-over message on a text label, chosen from a static state when the object starts.
 */
using UnityEngine;
using TMPro;

public class gameOverController : MonoBehaviour
{

    public enum GameOverState
    {
        Win,
        Lose,
        Cheat

    }
    
    [SerializeField] private TextMeshProUGUI gameOverStateText;
    /// <summary>
    /// Static, so it keeps its value across scene loads; if never assigned it defaults to Win.
    /// </summary>
    public static GameOverState GameState;

    public void changeText(GameOverState state) {
        // Any value outside the three named states shows "GAME OVER".
        gameOverStateText.text = state switch {
            GameOverState.Win => "YOU WIN",
            GameOverState.Lose => "YOU LOSE",
            GameOverState.Cheat => "CHEATER DETECTED",
            _ => "GAME OVER"
        };
    }

    // Start is called before the first frame update
    void Start()
    {
        changeText(GameState);
    }
}
