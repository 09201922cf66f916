/*
 * At start, shows the teammate whose identifier is set in the inspector in the TeammatePanel on
 * this object.
 */
using IdleEngine.Modules;
using UnityEngine;

[RequireComponent (typeof (TeammatePanel))]
public class SpecificTeammate : MonoBehaviour
{
	[SerializeField]
	private string _identifier;

	private void Start()
	{
		GetComponent<TeammatePanel>().SetTeammate(TeammateManager.instance.TeammateForIdentifier(_identifier), null);
	}
}
