using System;
using UnityEngine;

namespace PipeSystem {
	[Serializable]
	public class PipeElement {
		/// <summary>
		///     - Object to generate
		/// </summary>
		public GameObject Element;
		/// <summary>
		///     - Array of pipes that will spawn from this pipe element, if any
		/// </summary>
		public PipeElement[] Children;
		/// <summary>
		///     - The parent of this element, used mostly for referencing and traversing the pipe tree
		/// </summary>
		[HideInInspector]
		public PipeElement Parent;
	}
}
