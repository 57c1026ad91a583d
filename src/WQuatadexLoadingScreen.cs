using UnityEngine;
using UnityEngine.UI;

public class WQuatadexLoadingScreen : MonoBehaviour
{
    public Image loadBar;
    public Animator anim;

    public static WQuatadexLoadingScreen loadingScreen;

    void Start()
    {
        // Set in Start, so calling OpenScene before any loading screen has started finds no
        // instance.
        loadingScreen = this;
    }

    public void Update()
    {
        if(WGame.game.sceneLoad != null)
        {
            if(WGame.game.sceneLoader.progress <= 0.9f) //when the rider takes over, it will stop updating. may never be one
            {
                // Unity reports 0.9 while a load waits for activation, so the bar may never reach
                // full.
                loadBar.fillAmount = WGame.game.sceneLoader.progress;
            }
        }
    }

    //known as the "i never closed that fuckign camera" method:
    public static void OpenScene()
    {
        loadingScreen.anim.Play("open", 0);
    }

    public void Unload()
    {
        WGame.game.UnloadLoadingScreen();
    }
}
