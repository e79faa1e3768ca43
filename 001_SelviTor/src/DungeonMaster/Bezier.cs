/*
 * Holds an ordered list of BezierNodes and evaluates a piecewise cubic Bezier curve through them
 * from one normalized parameter ct in the range 0 to 1. Each segment runs from a node's Position,
 * pulled by its ForwardTangent, to the next node's Position, pulled by that node's
 * BackwardTangent. With loop set there is one extra segment, from the last node back to the first.
 * GetNodeIndexAtPoint, GetPoint and GetTangent share the same mapping from ct to a segment index
 * and a local t.
 */
using System.Collections.Generic;

using UnityEngine;

namespace DungeonMaster
{
    [System.Serializable]
    public class Bezier
    {
        [SerializeField]
        private List<BezierNode> nodes;

        public int Count { get { return nodes != null ? nodes.Count : 0; } }

        public BezierNode this[int index]
        {
            get
            {
                // Out-of-range indices and a null list give null rather than throwing, so
                // GetNodeAtPoint returns null on an empty curve.
                if(nodes != null && index >= 0 && index < nodes.Count)
                {
                    return nodes[index];
                }

                return null;
            }
        }

        public Bezier()
        {
            nodes = new List<BezierNode>();
        }

        public void AddNode(BezierNode _bezierNode)
        {
            nodes.Add(_bezierNode);
        }

        public void AddNode(Transform _transform, Vector3 _dir)
        {
            // One direction is mirrored, so the backward tangent is the exact opposite of the
            // forward one and the curve passes through the node without a kink.
            nodes.Add(new BezierNode(_transform, _dir, -_dir));
        }

        public void AddNode(Transform _transform, Vector3 _dir0, Vector3 _dir1)
        {
            nodes.Add(new BezierNode(_transform, _dir0, _dir1));
        }

        public void RemoveNode(int index)
        {
            nodes.RemoveAt(index);
        }

        public Vector3 GetPoint(float ct)
        {
            return GetPoint(ct, false);
        }

        public Vector3 GetPoint(float ct, bool loop)
        {
            return GetPoint(ct, loop, Vector3.zero);
        }

        public BezierNode GetNodeAtPoint(float ct, bool loop)
        {
            return this[GetNodeIndexAtPoint(ct, loop)];
        }

        public int GetNodeIndexAtPoint(float ct, bool loop)
        {
            // With fewer than two nodes there is no segment, so the first index is reported.
            if(nodes == null || nodes.Count < 2)
            {
                return 0;
            }

            int length = nodes.Count;

            ct = Mathf.Clamp01(ct);

            // Scales ct by the segment count. With 4 nodes and no loop there are 3 segments, so ct
            // = 0.5 gives u = 1.5 and segment 1; with loop there are 4 segments and u = 2.
            float u = ct / (1.0f / (loop ? (float)(length) : (float)(length - 1)));

            // ct of 1 is pinned to the last segment, because flooring u there would point one
            // segment past the end.
            return Mathf.Approximately(ct, 1f) ? (loop ? length - 1 : length - 2) : Mathf.Clamp(Mathf.FloorToInt(u), 0, loop ? length - 1 : length - 2);

        }

        public Vector3 GetPoint(float ct, bool loop, Vector3 root)
        {
            if(nodes == null || nodes.Count < 2)
            {
                return Vector3.zero;
            }

            int length = nodes.Count;

            ct = Mathf.Clamp01(ct);

            float u = ct / (1.0f / (loop ? (float)(length) : (float)(length - 1)));

            int index = Mathf.Approximately(ct, 1f) ? (loop ? length - 1 : length - 2) : Mathf.Clamp(Mathf.FloorToInt(u), 0, loop ? length - 1 : length - 2);
            
            // Local t is the fractional part of u; at ct = 1 it is forced to 1, so the result is
            // the end of the last segment instead of wrapping to 0.
            float t = Mathf.Approximately(ct, 1f) ? 1.0f : u % 1f;

            Vector3 p0 = nodes[index].Position;
            Vector3 p1 = p0 + nodes[index].ForwardTangent;
            // The closing segment of a loop wraps its end node to index 0.
            Vector3 p3 = nodes[(index + 1) >= length ? 0 : (index + 1)].Position;
            Vector3 p2 = p3 + nodes[(index + 1) >= length ? 0 : (index + 1)].BackwardTangent;

            // Cubic Bernstein form of the four control points, shifted by root.
            return root + (Mathf.Pow((1.0f - t), 3.0f) * p0 + 3.0f * Mathf.Pow((1.0f - t), 2) * t * p1 + 3.0f * (1 - t) * Mathf.Pow(t, 2.0f) * p2 + Mathf.Pow(t, 3.0f) * p3);
        }

        public Vector3 GetTangent(float ct, bool loop, Vector3 root)
        {
            if (nodes == null || nodes.Count < 2)
            {
                return Vector3.zero;
            }

            int length = nodes.Count;

            ct = Mathf.Clamp01(ct);

            float u = ct / (1.0f / (loop ? (float)(length) : (float)(length - 1)));

            int index = Mathf.Approximately(ct, 1f) ? (loop ? length - 1 : length - 2) : Mathf.Clamp(Mathf.FloorToInt(u), 0, loop ? length - 1 : length - 2);
            
            float t = Mathf.Approximately(ct, 1f) ? 1.0f : u % 1f;

            Vector3 p0 = nodes[index].Position;
            Vector3 p1 = p0 + nodes[index].ForwardTangent;
            Vector3 p3 = nodes[(index + 1) >= length ? 0 : (index + 1)].Position;
            Vector3 p2 = p3 + nodes[(index + 1) >= length ? 0 : (index + 1)].BackwardTangent;

            // Derivative of the same cubic with respect to local t; root is not added because the
            // result is a direction.
            return (-3.0f * Mathf.Pow((1.0f - t), 2f) * p0 + 3.0f * Mathf.Pow((1.0f - t), 2) * p1 - 6.0f * t * (1-t) * p1 - 3.0f * Mathf.Pow(t, 2.0f) * p2 + 6.0f * t * (1-t) * p2 + 3.0f * Mathf.Pow(t, 2.0f) * p3);

        }

    }
}
