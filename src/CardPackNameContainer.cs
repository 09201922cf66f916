using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The name banner over a card pack's art, named by the pack's art (e.g. "premium_pack").
/// </summary>
public class CardPackNameContainer : MonoBehaviour
{
    private const string NAME_TERM_PREFIX = "Panels/Shop/PackName/";

    [SerializeField]
    private Text nameLabel;

    public void SetPack(string packArt)
    {
        nameLabel.GetComponent<Localize>().SetTerm(NAME_TERM_PREFIX + packArt);
    }
}
