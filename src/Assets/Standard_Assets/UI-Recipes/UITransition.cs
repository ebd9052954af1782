/*
 * Drives a panel's open and closed state through the Animator "In" bool, opening it on the first
 * Update when OpenByDefault is set. Another UITransition can be recorded as overriding this panel,
 * and each Update polls it so this panel is restored once that one reports closed.
 */
using UnityEngine;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
public class UITransition : MonoBehaviour
{
	Animator An;
	bool Started=false;
	public bool OpenByDefault=false;
	bool m_Open;
	// Update is called once per frame
	void Update ()
	{
		UIUpdate();
	}
	public bool IsOpen
	{
		get
		{
			return m_Open;
		}
	}
	UITransition OverriddenBy=null;
	public bool IsForeground
	{
		get
		{
			// An open panel still counts as background while an overriding panel is recorded.
			if (OverriddenBy!=null)
				return false;
			return m_Open;
		}
	}
	protected virtual bool Restore()
	{
		return true;
	}
	protected virtual void UIIn()
	{
		if (An==null)
			return;
		An.SetBool("In",true);
	}
	protected virtual void UIClose()
	{
		new System.Diagnostics.StackTrace();
		if (An==null)
			return;
		An.SetBool("In",false);
	}
	protected virtual void UIOverride()
	{
		if (An==null)
			return;
		An.SetBool("In",true);
	}
	protected virtual void UIRestore()
	{
		if (An==null)
			return;
		An.SetBool("In",true);
	}
	protected void UIUpdate()
	{
		// Runs inside the first Update, so OpenByDefault opens the panel once.
		if (Started==false)
		{
			if (OpenByDefault==true)
			{
				OpenUI();
			}
			Started=true;
		}

		if (OverriddenBy!=null)
		if (OverriddenBy.IsOpen==false)
		{
			UnityEngine.Debug.Log("Overriding UI Closed!");
			RestoreUI();
		}
	}
	public void OpenUI()
	{
		if (gameObject!=null)
		{
			gameObject.SetActive(true);
			if (An==null)
				An=GetComponent<Animator>();
			UIIn();
			m_Open=true;
		}
	}
	public void ToggleUI()
	{
		if (m_Open)
		{
			CloseUI();
		}
		else
		{
			OpenUI();
		}
	}
	protected void CloseUI()
	{
		if (An==null)
			An=GetComponent<Animator>();
		UIClose();
		m_Open=false;
		OverriddenBy=null;
	}
	protected void OverrideUI(UITransition T)
	{
		UnityEngine.Debug.Log("Overriding..." + this.gameObject.name + " With "+T.gameObject.name);
		UIOverride();
		OverriddenBy=T;
	}
	public void RestoreUI()
	{
		
		if (OverriddenBy!=null)
			if (Restore()==true)
		{
			UIRestore();
		}
		// Cleared even when Restore returns false, so a refusal drops the override without
		// replaying UIRestore.
		OverriddenBy=null;
	}
	protected virtual void TransitionComplete()
	{
	}

}
