/*
 * Builds a sphere marker for each element of a pipe tree and removes them again.
 * RegenerateControlPoints clears old markers, walks the tree breadth-first from the pipe's base
 * element, then parents one kinematic sphere to each element it reached and records
 * marker-to-element pairs in ControlPointLinks. Enabling the component rebuilds the markers and
 * disabling it destroys them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PipeSystem {
	public class PipeEditor : MonoBehaviour {
		public Material CPMaterial;
		public Material PrimaryCPMaterial;
		public Material SelectedCPMaterial;

		public Material PipeMaterial;

		public PipeSystem_Superpipe Pipe;

		private List<PipeSystem_SuperpipeElement> ControlPoints = new List<PipeSystem_SuperpipeElement>();

		/// <summary>
		/// Keyed by the marker sphere, so a marker object can be mapped back to the pipe element it
		/// stands for.
		/// </summary>
		public Dictionary<GameObject, PipeSystem_SuperpipeElement> ControlPointLinks = new Dictionary<GameObject, PipeSystem_SuperpipeElement>();


		public void ClearControlPoints() {
			foreach (KeyValuePair<GameObject, PipeSystem_SuperpipeElement> pair in ControlPointLinks) {
				Destroy(pair.Key);
			}

			if(MC != null) {
				Destroy(MC);
			}

			ControlPoints.Clear();
			ControlPointLinks.Clear();
		}

		public void RegenerateControlPoints() {
			ClearControlPoints();

			if(Pipe == null) {
				return;
			}

			// Used as a FIFO queue, so ControlPoints ends up in level order; children lacking a
			// PipeSystem_SuperpipeElement are skipped along with their subtrees.
			List<PipeSystem_SuperpipeElement> toScan = new List<PipeSystem_SuperpipeElement>();
			toScan.Add(Pipe.SuperBaseElement);
			while(toScan.Count > 0) {
				PipeSystem_SuperpipeElement current = toScan[0];
				ControlPoints.Add(current);
				if(current.Children != null) {
					foreach(GameObject child in current.Children) {
						PipeSystem_SuperpipeElement pc = child.GetComponent<PipeSystem_SuperpipeElement>();
						if(pc != null) {
							toScan.Add(pc);
						}
					}
				}
				toScan.RemoveAt(0);
			}

			int count = 0;
			foreach(PipeSystem_SuperpipeElement element in ControlPoints) {
				GameObject target = GameObject.CreatePrimitive(PrimitiveType.Sphere);
				target.name = "Pipe Control Point "+(++count);
				target.layer = LayerMask.NameToLayer("Editor");
				target.transform.SetParent(element.transform);
				target.transform.position = element.transform.position;
				// The unit sphere primitive has diameter 1, so a radius of 0.25 gives a marker 1
				// unit wide, twice the pipe's width.
				target.transform.localScale = element.Radius * 4f * Vector3.one;
				Rigidbody r = target.AddComponent<Rigidbody>();
				r.isKinematic = true;

				ControlPointLinks.Add(target, element);

				// The pipe's root element and elements with a ConnectedAssetID get the primary
				// material.
				if(element.gameObject.GetComponent<PipeSystem_Superpipe>() != null || element.ConnectedAssetID != null) {
					target.GetComponent<MeshRenderer>().material = this.PrimaryCPMaterial;
				} else {
					target.GetComponent<MeshRenderer>().material = this.CPMaterial;
				}
			}
		}

		private void OnEnable() {
			RegenerateControlPoints();
		}

		/// <summary>
		/// Entries stay in both collections until RegenerateControlPoints clears them on the next
		/// enable.
		/// </summary>
		private void OnDisable() {
			foreach (KeyValuePair<GameObject, PipeSystem_SuperpipeElement> pair in ControlPointLinks) {
				Destroy(pair.Key);
			}

			if (MC != null) {
				Destroy(MC);
			}
		}

		private MeshCollider MC;
	}
}
