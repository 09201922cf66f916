/*
 * Rebuilds the list of objective panels whenever the objective manager reports a change. Start
 * subscribes and builds once, and OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

public class ObjectiveTab : MonoBehaviour
{
	[SerializeField]
	private ObjectivePanel _objectivePanelPrefab = null;
	[SerializeField]
	private ObjectiveOnCooldownPanel _objectiveOnCooldownPrefab = null;
	[SerializeField]
	private RectTransform _panelRoot = null;

	private void Start()
	{
		ObjectiveManager.instance.OnObjectivesChanged+=OnObjectivesChanged;
		OnObjectivesChanged(ObjectiveManager.instance.activeObjectives);
	}

	void OnDestroy ()
	{
		ObjectiveManager.instance.OnObjectivesChanged-=OnObjectivesChanged;
	}

	public void OnObjectivesChanged(IList<Objective> objectives)
	{
		// Each rebuild starts from an empty root; the challenger objective, if any, goes first,
		// then each active objective in order.
		_panelRoot.DestroyAllChildren();
		if(ObjectiveManager.instance.challengerObjective != null) {
			ObjectivePanel panel = Instantiate(_objectivePanelPrefab, _panelRoot, false);
			panel.SetChallengerObjective(ObjectiveManager.instance.challengerObjective);
		}
		for(int i = 0; i < objectives.Count; i++) {
			ObjectivePanel panel = Instantiate(_objectivePanelPrefab, _panelRoot, false);
			panel.SetObjective(objectives[i]);
		}
		// A cooldown panel fills a free slot: with 3 concurrent objectives and 2 active, one is
		// added.
		if(objectives.Count < ConfigManager.instance.ConcurrentObjectiveCount) {
			Instantiate(_objectiveOnCooldownPrefab, _panelRoot, false);
		}
	}
}
