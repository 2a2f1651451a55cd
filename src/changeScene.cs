/*
 * Button hooks: call UR.SH.changePhaseTurnSoud, then load the named scene, or quit the
 * application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class changeScene : MonoBehaviour
{
    public void changeSceneTo(string sName)
    {
        UR.SH.changePhaseTurnSoud();
        SceneManager.LoadScene(sName);
    }

    public void exitGame()
    {
        Application.Quit();
    }

}
