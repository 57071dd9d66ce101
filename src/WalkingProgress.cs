/*
 * Keeps a sliding window of recent horizontal steps, at least about 24 units of path once that
 * much has been walked, with running sums of its path length and net displacement. Record adds a
 * step and returns its credit: the step length scaled by how straight the window's path is. Reset
 * empties the window, and CarryBonus turns a level into carry weight.
 */
using System;
using System.Collections.Generic;

namespace OverweightSkill
{
    internal sealed class WalkingProgress
    {
        private const double WindowDistance = 24.0;
        private const double MinimumDistance = 4.0;
        private const double MinimumDirectness = 0.6;

        private readonly struct Step
        {
            public readonly double X, Z, Length;
            public Step(double x, double z, double length) { X = x; Z = z; Length = length; }
        }

        private readonly Queue<Step> steps = new Queue<Step>();
        /// <summary>
        /// These sums always match the steps in the queue.
        /// </summary>
        private double distance, netX, netZ;

        public double Record(double x, double z, bool eligible)
        {
            double length = Math.Sqrt(x * x + z * z);
            // Zero-length steps are neither queued nor credited.
            if (length <= 0.0) return 0.0;

            steps.Enqueue(new Step(x, z, length));
            distance += length;
            netX += x;
            netZ += z;
            // The queue is never empty here, since a step was just added, so Peek is safe.
            while (distance - steps.Peek().Length >= WindowDistance) {
                var old = steps.Dequeue();
                distance -= old.Length;
                netX -= old.X;
                netZ -= old.Z;
            }
            if (!eligible || distance < MinimumDistance) return 0.0;

            // Maps the net-to-path ratio from 0.6 to 0 and from 1 to 1; for example, 18 net over
            // 24 gives 0.375, so a 0.1 step earns 0.0375.
            double directness = (Math.Sqrt(netX * netX + netZ * netZ) / distance - MinimumDirectness)
                                / (1.0 - MinimumDirectness);
            return length * Math.Max(0.0, Math.Min(1.0, directness));
        }

        public void Reset()
        {
            steps.Clear();
            distance = netX = netZ = 0.0;
        }

        public static float CarryBonus(float level)
            => 2f * Math.Max(0f, Math.Min(100f, level));
    }
}
