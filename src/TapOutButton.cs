/*
 * Deactivates its own object on any frame before the guide has finished. Its click handler
 * forwards to OpponentManager's PlayerTappedOut.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;

[RequireComponent(typeof(Button))]
public class TapOutButton : MonoBehaviour
{
    //-------------------------------------------------------------------------
    void Update ()
    {
        if(GuideManager.instance.HasGuideFinished() == false)
        {
            gameObject.SetActive(false);
            return;
        }
	}


    //-------------------------------------------------------------------------
    public void OnClick()
    {
        OpponentManager.instance.PlayerTappedOut();
    }
}
