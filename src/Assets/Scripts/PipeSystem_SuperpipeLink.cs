/*
 * Splices this object into a tree of PipeSystem_SuperpipeElement children by inserting a tap
 * element at the nearest point of the nearest segment and branching from the tap to itself;
 * unlinking restores the segment. Active is watched every frame, and after each change the pipe's
 * UpdateNeeded is raised so the pipe is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PipeSystem
{
    // Taps this object into the nearest segment of a PipeSystem_Superpipe (the element-tree twin of SuperpipeLink).
    public class PipeSystem_SuperpipeLink : MonoBehaviour
    {
        public PipeSystem_Superpipe Pipe;
        public bool Active;

        private bool WasActive;
        private GameObject TapPoint;
        private PipeSystem_SuperpipeElement TapParent;

        /// <summary>
        /// Links when Active turns on, retrying every frame until the pipe is enabled; unlinks once
        /// a linked object is switched off or its pipe is disabled.
        /// </summary>
        void Update()
        {
            if (!WasActive && Active)
            {
                if (Pipe.enabled == true)
                {
                    AddPoint();
                    WasActive = Active;
                }
            }
            else if ((WasActive && !Active) || (Active && Pipe.enabled == false))
            {
                Unlink();
            }
        }

        public void CreateLink()
        {
            if (!WasActive)
            {
                Active = true;
                WasActive = true;
                AddPoint();
            }
        }

        private float ClosestDistance;
        private Vector3 ClosestPoint;
        private PipeSystem_SuperpipeElement ClosestA;
        private GameObject ClosestB;

        private void AddPoint()
        {
            // 9999 marks that no segment was found, as when the pipe object has no element, and
            // then nothing is added.
            ClosestDistance = 9999f;
            GetClosestLine(Pipe.GetComponent<PipeSystem_SuperpipeElement>());
            if (ClosestDistance == 9999f)
                return;

            TapPoint = new GameObject(gameObject.name + " Tapping Point");
            TapPoint.transform.position = ClosestPoint;
            PipeSystem_SuperpipeElement Tap = TapPoint.AddComponent<PipeSystem_SuperpipeElement>();
            Tap.Pipe = Pipe;
            Tap.Radius = ClosestA.Radius;
            // The tap keeps B as its first child, which Unlink uses to restore the tree; replacing
            // B in A's children turns A to B into A to tap to B, plus a branch from the tap to
            // this object.
            Tap.Children = new List<GameObject> { ClosestB, gameObject };

            ClosestA.Children[ClosestA.Children.IndexOf(ClosestB)] = TapPoint;
            TapParent = ClosestA;

            PipeSystem_SuperpipeElement Own = GetComponent<PipeSystem_SuperpipeElement>();
            if (Own == null)
                Own = gameObject.AddComponent<PipeSystem_SuperpipeElement>();
            Own.Pipe = Pipe;
            Own.Radius = Tap.Radius;

            Pipe.UpdateNeeded = true;
        }

        public void Remove()
        {
            if (Active)
                Unlink();
        }

        private void Unlink()
        {
            if (TapPoint != null)
            {
                // Puts the tap's first child back where the tap was in the parent's list.
                int i = TapParent.Children.IndexOf(TapPoint);
                if (i >= 0)
                    TapParent.Children[i] = TapPoint.GetComponent<PipeSystem_SuperpipeElement>().Children[0];
                Destroy(TapPoint);
                TapPoint = null;
            }
            Pipe.UpdateNeeded = true;
            WasActive = false;
            Active = false;
        }

        private void GetClosestLine(PipeSystem_SuperpipeElement E)
        {
            if (E == null || E.Children == null)
                return;

            foreach (GameObject C in E.Children)
            {
                // Skipping itself keeps the search out of this object's own branch.
                if (C == gameObject)
                    continue;
                Vector3 A = E.transform.position;
                Vector3 AB = C.transform.position - A;
                // Clamped projection of this object onto segment A to B, where a zero-length
                // segment gives A: with A (0,0,0), B (4,0,0) and this object at (1,2,0), the
                // factor is 4/16 = 0.25, the point is (1,0,0) and the distance is 2.
                float Mult = AB.sqrMagnitude == 0 ? 0 : Mathf.Clamp01(Vector3.Dot(AB, transform.position - A) / AB.sqrMagnitude);
                Vector3 ClPoint = A + Mult * AB;
                float Distance = (ClPoint - transform.position).magnitude;
                if (Distance < ClosestDistance)
                {
                    ClosestDistance = Distance;
                    ClosestPoint = ClPoint;
                    ClosestA = E;
                    ClosestB = C;
                }
                GetClosestLine(C.GetComponent<PipeSystem_SuperpipeElement>());
            }
        }
    }
}
