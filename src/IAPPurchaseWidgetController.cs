/*
 * Shows a purchase-in-progress widget while an IAP transaction runs, but only on the top
 * controller. Enabled controllers push themselves onto a stack owned by the manager singleton and
 * shared through a static field. On transaction start and finish, a controller acts only when the
 * stack is empty or it is on top. Disabling a controller pops the stack and, by default, hides its
 * widget.
 */
using UnityEngine;
using System.Collections;
using IdleEngine.Modules;


public class _IAPPurchaseWidgetManager : Singleton<_IAPPurchaseWidgetManager>
{
	public System.Collections.Generic.Stack<IAPPurchaseWidgetController> activeWidgets = new System.Collections.Generic.Stack<IAPPurchaseWidgetController>();

	protected override void Awake()
	{
		base.Awake();
		activeWidgets = new System.Collections.Generic.Stack<IAPPurchaseWidgetController>();
	}
}


public class IAPPurchaseWidgetController : MonoBehaviour
{

	[SerializeField]
	private GameObject widget;

	public bool disableWidgetOnControllerDisable = true;

	private static System.Collections.Generic.Stack<IAPPurchaseWidgetController> _activeWidgets;

	private void Start()
	{
		_activeWidgets = Singleton<_IAPPurchaseWidgetManager>.instance.activeWidgets;

		Singleton<IAPManager>.instance.OnIAPTransactionStarted += OnIAPStarted;
		Singleton<IAPManager>.instance.OnIAPTransactionFinished += OnIAPFinished;

		widget.SetActive(false);

		// The Contains check stops a controller being pushed twice when OnEnable has already added
		// it.
		if (!_activeWidgets.Contains(this))
		{
			_activeWidgets.Push(this);
		}
	}

	private void OnEnable()
	{
		if (_activeWidgets == null)
		{
			_activeWidgets = Singleton<_IAPPurchaseWidgetManager>.instance.activeWidgets;
		}

        if (!_activeWidgets.Contains(this))
        {
            _activeWidgets.Push(this);
        }
	}

	private void OnDisable()
	{
		if (_activeWidgets == null)
		{
			_activeWidgets = Singleton<_IAPPurchaseWidgetManager>.instance.activeWidgets;
		}

		if (disableWidgetOnControllerDisable)
		{
            widget.SetActive(false);
        }

		_activeWidgets.Pop();
	}

    public void OnIAPStarted()
    {
	    if (_activeWidgets.Count > 0 && _activeWidgets.Peek() != this)
	    {
		    return;
	    }

        if (!isActiveAndEnabled)
        {
            return;
        }

        widget.SetActive(true);

	}

    public void OnIAPFinished(bool success)
    {
	    if (_activeWidgets.Count > 0 && _activeWidgets.Peek() != this)
	    {
		    return;
	    }

		// The widget is hidden even on an inactive controller, as long as the widget itself is
		// still showing.
		if (!isActiveAndEnabled && !widget.activeSelf)
		{
			return;
		}

        widget.SetActive(false);
    }
}
