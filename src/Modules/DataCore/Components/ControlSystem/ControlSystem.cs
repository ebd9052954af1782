/*
 * Central input-control hub that sits on the DataCore object and is reached through static
 * methods, which look up the component through DataCore.GetCore() and cache it in ActiveControl.
 * It keeps a list of registered control methods and makes exactly one of them Active, disabling
 * the others and enabling it only while no locks are held. GameObjects can lock control or the UI;
 * the first control lock disables the active controller and releasing the last one re-enables it.
 * Screen-space deadzones and the per-frame consumed-input flag are rebuilt or cleared in
 * LateUpdate, so both only hold for a short window of frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

	public class ControlSystem : MonoBehaviour
	{
		/// <summary>
		/// Registered control methods. Both RegisterControlMethod and ActiveControlMethod check for
		/// an existing entry first, so a method appears at most once when added through them.
		/// </summary>
		List<IControlMethod> Controllers = new List<IControlMethod>();
		List<Rect> Deadzones = new List<Rect>();
		/// <summary>
		/// Rects added during the current frame. LateUpdate moves them into Deadzones, so a rect
		/// added in one frame blocks points only during the next frame.
		/// </summary>
		List<Rect> NewDeadzones = new List<Rect>();
		/// <summary>
		/// While either lock list is non-empty, isLocked is true and ActiveControlMethod will not
		/// enable the controller it switches to.
		/// </summary>
		List<GameObject> ControlLocks = new List<GameObject>();
		/// <summary>
		/// Unlike ControlLocks, LockUI adds without a duplicate check, and List.Remove drops only
		/// one occurrence. An object that locks twice must therefore unlock twice.
		/// </summary>
		List<GameObject> UILocks = new List<GameObject>();
		public IControlMethod Active;
		/// <summary>
		/// Cached instance used by every static method, filled on first use from the DataCore core
		/// object.
		/// </summary>
		static ControlSystem ActiveControl;
		public static bool TouchControls = false;
		public ConsumeType Consumed = ConsumeType.none;
		
		void Start()
		{
		}

		#region ControlMethod Management
        //Start and End Controller
        //Set and Get Controller
        //Look and Reset

        //Start and End Controller
        public static void RegisterControlMethod(IControlMethod Meth)
		{
			ControlSystem Cont = DataCore.GetCore().GetComponent<ControlSystem>();
			if (Cont == null)
			{
				return;
			}
			if (!Cont.Controllers.Contains(Meth))
			{
				Cont.Controllers.Add(Meth);
			}
		}

		public static void UnregisterControlMethod(IControlMethod Meth)
		{
			GameObject Core = DataCore.GetCore();
			if (Core == null)
			{
				return;
			}
			ControlSystem Cont = Core.GetComponent<ControlSystem>();
			if (Cont == null)
			{
				return;
			}
			Cont.Controllers.Remove(Meth);
		}

        //Set and Get Controller
        public static IControlMethod GetActiveControlMethod()
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			if (ActiveControl == null)
			{
				return null;
			}
			return ActiveControl.Active;
		}

		/// <summary>
		/// Switches the active controller and returns the previous one so the caller can restore it
		/// later. A null argument changes nothing and returns null. An unknown method is
		/// registered, and every other non-null controller is disabled.
		/// </summary>
		public static IControlMethod ActiveControlMethod(IControlMethod Meth)
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			if (ActiveControl == null)
			{
				return null;
			}

			if (Meth == null)
			{
				return null;
			}
			
			if (ActiveControl.Controllers.IndexOf(Meth) == -1)
			{
				ActiveControl.Controllers.Add(Meth);
			}
			
			for (int i = 0; i < ActiveControl.Controllers.Count; i++)
			{
				if (ActiveControl.Controllers[i] != Meth)
                {
                    if (ActiveControl.Controllers[i] != null)
                    {
                        ActiveControl.Controllers[i].DisableController();
                    }
                }
			}

			IControlMethod OldControl = ActiveControl.Active;
			ActiveControl.Active = Meth;
			if (ActiveControl.Active != null)
			{
				// When locks are held, the new controller stays disabled; UnlockControl enables it
				// once the last control lock is released. Sync still runs, even while locked.
				if (ActiveControl.UILocks.Count == 0 && ActiveControl.ControlLocks.Count == 0)
				{
					ActiveControl.Active.EnableController();
				}
				ActiveControl.Active.Sync();
			}
			return OldControl;
		}

        //Look and Reset
		public static void LookAt(Vector3 V)
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			ActiveControl.Look(V);
		}

		public static void SetRotation(Quaternion Q)
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			ActiveControl.SetRot(Q);
		}
		
		public void Look(Vector3 V)
		{
			Active.LookAt(V);
		}
		
		public void SetRot(Quaternion V)
		{
			Active.SetRotation(V);
		}
		
		/// <summary>
		/// A rect given here is tested only after the next LateUpdate and for one frame, so callers
		/// must resubmit it every frame to keep an area blocked.
		/// </summary>
		public static void BlockoutRect(Rect Rct)
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			ActiveControl.NewDeadzones.Add(Rct);
		}

        public void Blockout(Rect Rct)
        {
            NewDeadzones.Add(Rct);
        }
		#endregion

		#region ControlMethod Interface
		/// <summary>
		/// True only when the selected UI object has an InputField, which means text entry has
		/// focus.
		/// </summary>
		public static bool IsUIElementActive()
		{
			if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when the point is free for control input. A point over any UI object, or
		/// inside a deadzone, gives false. For example, with deadzone Rect(0,0,100,50), the point
		/// (10,10) gives false and (150,10) gives true.
		/// </summary>
		public bool CheckBlockout(Vector2 V)
		{
			if (EventSystem.current.IsPointerOverGameObject())
			{
				return false;
			}
			
			foreach (Rect Deadzone in Deadzones)
			{
				if (Deadzone.Contains(V))
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool BlockoutTest(Vector2 V)
		{
			if (EventSystem.current.IsPointerOverGameObject())
			{
				return false;
			}
			
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			
			// With no ControlSystem found, only the UI pointer check can block input.
			if (ActiveControl == null)
			{
				return true;
			}

			foreach (Rect Deadzone in ActiveControl.Deadzones)
			{
				if (Deadzone.Contains(V))
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool isLocked
		{
			get
			{

				if (ActiveControl == null)
				{
					ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
				}

				if (ActiveControl.ControlLocks.Count > 0)
				{
					return true;
				}
				if (ActiveControl.UILocks.Count > 0)
				{
					return true;
				}
				return false;
			}
		}
		
		public static bool isUIActive()
        {
            if (ActiveControl == null)
            {
                ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
            }

            if (ActiveControl.UILocks.Count > 0)
            {
                return true;
            }
            return false;
		}
		
		/// <summary>
		/// Locks are keyed by GameObject and deduplicated. The active controller is disabled only
		/// when the count goes from zero to one.
		/// </summary>
		public static void LockControl(GameObject G)
		{
			Debug.Log(G.name + " Is Locking Control.");
			ControlSystem Cont = DataCore.GetCore().GetComponent<ControlSystem>();
			if (Cont == null)
			{
				return;
			}
			if (!Cont.ControlLocks.Contains(G))
			{
				Cont.ControlLocks.Add(G);
			}
			
			Debug.Log("There are now " + Cont.ControlLocks.Count + " Active Control Locks");
			if (Cont.ControlLocks.Count == 1)
			{
				Cont.Active.DisableController();
			}
		}

		public static void UnlockControl(GameObject G)
		{
			ControlSystem Cont = DataCore.GetCore().GetComponent<ControlSystem>();
			if (Cont == null)
			{
				return;
			}
			Cont.ControlLocks.Remove(G);
			// The controller is re-enabled when no control locks remain. Afterwards the last
			// registered controller is synced, which need not be Active.
			if (Cont.ControlLocks.Count == 0)
			{
				Cont.Active.EnableController();
			}
			Cont.Controllers[Cont.Controllers.Count - 1].Sync();
		}

		public static void LockUI(GameObject G)
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			ActiveControl.UILocks.Add(G);
		}
		
		public static void UnlockUI(GameObject G)
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			ActiveControl.UILocks.Remove(G);
		}

		public static bool StartControl()
		{
			return true;
		}
		public static bool EndControl()
		{
			return false;
		}
		
		/// <summary>
		/// The values combine so that both (3) is keyboard (1) plus mouse (2). The consume methods
		/// build this combination through explicit checks.
		/// </summary>
		public enum ConsumeType
		{
			none = 0,
			keyboard = 1,
			mouse = 2,
			both = 3
		}
		
		/// <summary>
		/// From keyboard this moves to both. Any other state becomes mouse.
		/// </summary>
		public static void ConsumeMouseInput()
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			if (ActiveControl.Consumed == ConsumeType.keyboard)
			{
				ActiveControl.Consumed = ConsumeType.both;
			}
			else
			{
				ActiveControl.Consumed = ConsumeType.mouse;
			}
		}
		
		public static void ConsumeKeyboardInput()
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			if (ActiveControl.Consumed == ConsumeType.mouse)
			{
				ActiveControl.Consumed = ConsumeType.both;
			}
			else
			{
				ActiveControl.Consumed = ConsumeType.keyboard;
			}
		}
		
		public static bool ConsumedMouseInput()
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			
			if (ActiveControl.Consumed == ConsumeType.mouse)
			{
				return true;
			}
			else if (ActiveControl.Consumed == ConsumeType.both)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Keyboard input also counts as consumed while a text field is selected.
		/// </summary>
		public static bool ConsumedKeyboardInput()
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			
			if (ActiveControl.Consumed == ConsumeType.keyboard)
			{
				return true;
			}
			else if (ActiveControl.Consumed == ConsumeType.both)
			{
				return true;
			}

			return IsUIElementActive();
		}
		#endregion

		/// <summary>
		/// LateUpdate runs after all Update calls. Consumption flags set during Update are visible
		/// to later checks in the same frame and are then cleared. The deadzones collected this
		/// frame become the active set.
		/// </summary>
		void LateUpdate()
		{
			Deadzones = NewDeadzones;
			NewDeadzones = new List<Rect>();
			Consumed = ConsumeType.none;
		}
		
		/// <summary>
		/// Re-syncs the active controller with its current state.
		/// </summary>
		public static void Tare()
		{
			if (ActiveControl == null)
			{
				ActiveControl = DataCore.GetCore().GetComponent<ControlSystem>();
			}
			ActiveControl.Active.Sync();
		}
	}
