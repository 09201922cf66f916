/*
 * Every 10 seconds, repoints the OverlayWithCutout singleton at this object's RectTransform and
 * the serialized secondary target; OnClick only writes a log message.
 */
using UnityEngine;
using System.Collections;

public class OverlayTester : MonoBehaviour
{
    [SerializeField] RectTransform _secondary;

    IEnumerator Start()
    {
        while( true )
        {
            SceneSingleton<OverlayWithCutout>.instance.SetTarget( transform as RectTransform );
            SceneSingleton<OverlayWithCutout>.instance.SetSecondaryTarget( _secondary );
            yield return new WaitForSeconds( 10 );
        }
    }

    public void OnClick()
    {
        Debug.Log( "Clicked" );
    }
}
