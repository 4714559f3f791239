/*
 * Solvers that assign each item, keyed by any object and given a cost, to one of NumPartitions
 * partitions numbered from 0, and return an item-to-partition map. Fixed items are always placed
 * in partition 0. The brute-force solver tries every assignment and keeps the one with the
 * smallest heaviest-partition load. The complete-greedy solver places items largest first, tries
 * the lightest partition first and scores by the gap between the heaviest and lightest partitions.
 * It also prunes branches and stops early on a near-perfect balance. IsProblemSizeReasonable tells
 * callers whether a solver can be expected to finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoLib.Scheduling
{
    public abstract class AbstractPartitionSolver
    {
        public abstract bool IsProblemSizeReasonable(int NumPartitions, int NumItems);

        public abstract Dictionary<Object, int> FindOptimalAffinity(int NumPartitions, Dictionary<Object, double> Costs, HashSet<Object> FixedItems);
    }

    public class BruteForcePartitionSolver : AbstractPartitionSolver
    {
        public override bool IsProblemSizeReasonable(int NumPartitions, int NumItems)
        {
            // NumPartitions^NumItems is the number of leaves the enumeration visits. For example,
            // 4 partitions with 12 items give 16,777,216 and pass, while 13 items give 67,108,864
            // and fail.
            return Math.Pow(NumPartitions, NumItems) < 20000000;
        }


        public override Dictionary<object, int> FindOptimalAffinity(int NumPartitions, Dictionary<object, double> Costs, HashSet<object> FixedItems)
        {
            Dictionary<object, int> bestAssignment = new Dictionary<object, int>();
            LinkedList<object> unassignedNodes = new LinkedList<object>();

            // Items are pushed to the front, so they are assigned in reverse key order. This order
            // only decides which of equally scored assignments is kept, since a later one must be
            // strictly lower to replace it.
            foreach (object key in Costs.Keys) unassignedNodes.AddFirst(key);

            // Partitions run from 0 to NumPartitions-1. The starting bound is infinite, so the first
            // assignment scored is always kept, however large the costs.
            EnumerateAffinityAssignment(NumPartitions - 1, Costs, FixedItems, unassignedNodes, new Dictionary<object,int>(), bestAssignment, double.PositiveInfinity);
            return bestAssignment;
        }

        /// <summary>
        /// Depth-first enumeration: each level takes the head of UnassignedNodes, sets its
        /// partition, removes it, recurses and then puts it back, so the list is restored on
        /// return. BestTime is passed by value and the call returns the best makespan known after
        /// its subtree. BestAssignment is shared and is overwritten at every strictly better leaf.
        /// </summary>
        private double EnumerateAffinityAssignment(int AffinityRange, Dictionary<object, double> Costs, HashSet<object> FixedItems, LinkedList<object> UnassignedNodes, Dictionary<object, int> Assignment, Dictionary<object, int> BestAssignment, double BestTime)
        {
            if (UnassignedNodes.Count == 0)
            {
                double t = CalculateScore(Assignment, Costs);
                if (t < BestTime)
                {
                    BestTime = t;
                    BestAssignment.Clear();
                    foreach (KeyValuePair<object, int> pair in Assignment)
                    {
                        BestAssignment.Add(pair.Key, pair.Value);
                    }
                }

                return BestTime;
            }
            else
            {
                object next = UnassignedNodes.First.Value;

                // Explore all partition assignments for next if it's not fixed.
                // If it's fixed, explore assignments with it fixed to the processor it's
                // fixed to.
                if (FixedItems.Contains(next))
                {
                    // A fixed item gets a single branch, partition 0.
                    Assignment[next] = 0;
                    UnassignedNodes.RemoveFirst();
                    double t = EnumerateAffinityAssignment(AffinityRange, Costs, FixedItems, UnassignedNodes, Assignment, BestAssignment, BestTime);
                    UnassignedNodes.AddFirst(next);

                    return t;
                }
                else
                {
                    // Try all assignments
                    for (int aff = 0; aff <= AffinityRange; aff++)
                    {
                        // Entries are overwritten rather than removed on backtracking. Every item
                        // is rewritten on the current path before a leaf is reached, so no stale
                        // value is scored.
                        Assignment[next] = aff;
                        UnassignedNodes.RemoveFirst();

                        double t = EnumerateAffinityAssignment(AffinityRange, Costs, FixedItems, UnassignedNodes, Assignment, BestAssignment, BestTime);

                        // Add next back in to the linked list
                        UnassignedNodes.AddFirst(next);
                        // The improved bound is carried into later siblings, so they replace
                        // BestAssignment only by beating it.
                        if (t < BestTime) BestTime = t;
                    }

                    return BestTime;
                }
            }
        }

        /// <summary>
        /// Calculate the makespan score of an affinity configuration.
        /// </summary>
        private double CalculateScore(Dictionary<object, int> Affinity, Dictionary<object, double> Costs)
        {
            // Sums cost per partition and returns the heaviest sum. For example, A=3 and B=2 on
            // partition 0 with C=4 on partition 1 give {0:5, 1:4}, so the score is 5. Partitions
            // with no items take no part, and an empty Affinity makes Max throw
            // InvalidOperationException.
            Dictionary<int, double> ProcessorWeights = new Dictionary<int, double>();
            foreach (KeyValuePair<object, int> pair in Affinity)
            {
                if (ProcessorWeights.ContainsKey(pair.Value))
                {
                    ProcessorWeights[pair.Value] += Costs[pair.Key];
                }
                else
                {
                    ProcessorWeights[pair.Value] = Costs[pair.Key];
                }
            }

            return ProcessorWeights.Values.Max();
        }
    }

    public class CompleteGreedyAlgorithmPartitionSolver : AbstractPartitionSolver
    {
        // Use array repr
        private int NumObjects, NumPartitions;
        /// <summary>
        /// Per-call state that FindOptimalAffinity copies in and CGASearch reads, so one instance
        /// must not run two searches at once.
        /// </summary>
        private double[] Costs;
        private bool[] IsFixed;
        private double SumAllNumbers;

        /// <summary>
        /// The search stops once a leaf's max-min gap is below this value; the default is 1e-4.
        /// </summary>
        public double AllowedErrorRange { get; set; }

        private double[] BestPartitionWeights = new double[100];

        public CompleteGreedyAlgorithmPartitionSolver()
        {
            this.AllowedErrorRange = 1e-4;
        }

        public override bool IsProblemSizeReasonable(int NumPartitions, int NumItems)
        {
            // No size limit; the search relies on pruning and the early stop.
            return true;
        }

        public override Dictionary<object, int> FindOptimalAffinity(int NumPartitions, 
            Dictionary<object, double> Costs, HashSet<object> FixedItems)
        {

            // Map objects to nodes
            Dictionary<object, int> obj2Int = new Dictionary<object, int>();
            int index = 0;

            // Assign fixed objects first to get indexes 0 .. FixedItems.Count-1
            var free = Costs.Keys.Except(FixedItems);// objects that need "free" assignment

            // Assign indices to fixed nodes.
            foreach (object obj in FixedItems)
            {
                // Fixed items take the lowest indices, so CGASearch meets them first on a single
                // branch. Their costs are then added to partition 0 once, on the only path, and
                // never need to be undone.
                obj2Int[obj] = index++;
            }

            // Assign index to free nodes in descending cost order
            foreach (object obj in free.OrderByDescending(x => Costs[x]))
            {
                // Free items are indexed by descending cost, so the largest are placed first and
                // the first leaf reached is the greedy largest-first assignment.
                obj2Int[obj] = index++;
            }

            double[] costArr = new double[index];
            bool[] fixedArr = new bool[index];
            double sumOfAllNumbers = 0;
            foreach (KeyValuePair<Object, double> pair in Costs)
            {
                costArr[obj2Int[pair.Key]] = pair.Value;
                sumOfAllNumbers += pair.Value;
                fixedArr[obj2Int[pair.Key]] = FixedItems.Contains(pair.Key);
            }

            // Assign class variables...
            this.NumObjects = index;
            this.NumPartitions = NumPartitions;
            this.Costs = costArr;
            this.IsFixed = fixedArr;
            this.SumAllNumbers = sumOfAllNumbers;
            this.BestPartitionWeights = new double[NumPartitions];

            // Start searching...

            double[] scores = new double[NumPartitions];
            int[] tempBestAssignment = new int[index];
            // The bound starts at the total cost. If no leaf gets strictly below it,
            // tempBestAssignment keeps its zero entries, which puts every item in partition 0.
            CGASearch(0, new int[index], scores, tempBestAssignment, sumOfAllNumbers);
            
            // Copy the results
            Dictionary<Object, int> retval = new Dictionary<Object, int>();
            foreach (KeyValuePair<Object, int> pair in obj2Int)
            {
                // Indices are translated back to the caller's objects through obj2Int.
                retval[pair.Key] = tempBestAssignment[pair.Value];
            }

            return retval;
        }

        /// <summary>
        /// Recursive search over levels 0 to NumObjects-1. CurrentPartition and
        /// CurrentPartitionWeights are changed in place and restored after each free branch. It
        /// returns the smallest max-min gap found in its subtree, or BestScore if nothing beat it,
        /// and it writes BestPartition at every improving leaf.
        /// </summary>
        private double CGASearch(int CurLevel, int[] CurrentPartition, double[] CurrentPartitionWeights,
            int[] BestPartition, double BestScore)
        {
            // We are recursing to leaves
            if (CurLevel <= NumObjects - 1)
            {

                // Check if current node is fixed, and skip trying other assignments if it is.
                if (IsFixed[CurLevel])
                {
                    CurrentPartition[CurLevel] = 0;
                    CurrentPartitionWeights[0] += Costs[CurLevel];
                    return CGASearch(CurLevel + 1, CurrentPartition, CurrentPartitionWeights, BestPartition, BestScore);
                }

                // Find maximum loaded partition.
                double curMaxWeight = -1;
                for (int p = 0; p < NumPartitions; p++)
                {
                    if (CurrentPartitionWeights[p] > curMaxWeight)
                        curMaxWeight = CurrentPartitionWeights[p];
                }

                // Prune searches that are guaranteed to be bad.
                // (i.e. best possible distribution of remaining elements
                // is worse than the best found.)
                if ((curMaxWeight - (SumAllNumbers - curMaxWeight) / (NumPartitions-1)) > BestScore)
                {
                    // A branch is cut when the heaviest load, minus the rest of the total spread
                    // over the other NumPartitions-1 partitions, exceeds BestScore. For example,
                    // with 2 partitions, a total of 10 and a heaviest load of 8: 8 - 2/1 = 6, so
                    // with BestScore 4 the branch is cut.
                    return BestScore;
                }

                // Create an index-array and sort it to order by partition load.
                int[] index = new int[NumPartitions];
                for (int i = 0; i < NumPartitions; i++) index[i] = i;
                // Orders the partition indices by ascending load. For example, weights [5,2,7]
                // give index [1,0,2].
                for (int i = 0; i < NumPartitions; i++)
                {
                    for (int j = i + 1; j < NumPartitions; j++)
                    {
                        if (CurrentPartitionWeights[index[i]] > CurrentPartitionWeights[index[j]])
                        {
                            int temp = index[i]; index[i] = index[j]; index[j] = temp;
                        }
                    }
                }

                // No obvious best assignment, search all children.
                double tempBestScore = BestScore;
                for (int i = 0; i < NumPartitions; i++)
                {
                    // Lighter partitions are tried first.
                    int partitionIndex = index[i];
                    CurrentPartition[CurLevel] = partitionIndex;

                    double oldPartitionWeight = CurrentPartitionWeights[partitionIndex];
                    CurrentPartitionWeights[partitionIndex] += Costs[CurLevel];

                    // Recurse: Assign assignment of nodes [CurLevel+1 .. NumObjects-1]
                    double thisScore = CGASearch(CurLevel + 1, CurrentPartition, CurrentPartitionWeights,
                        BestPartition, tempBestScore);

                    if (thisScore < tempBestScore)
                    {
                        tempBestScore = thisScore;
                    }
                    // Restores the weight so the next sibling starts from the same loads.
                    CurrentPartitionWeights[partitionIndex] = oldPartitionWeight;

                    // Break if the assignment is within some epsilon of allowed range, since
                    // we already have a solution that's "good enough."
                    if (thisScore < AllowedErrorRange)
                    {
                        // A gap below AllowedErrorRange returns at once and skips the remaining
                        // siblings. The same value then passes this test in every ancestor, so the
                        // whole search unwinds.
                        return thisScore;
                    }

                }

                return tempBestScore;
            }
            // Done assigning the whole 
            else
            {

                double min = double.MaxValue;
                double max = 0;

                // At a leaf, the score is the gap between the heaviest and lightest partition.
                for (int i = 0; i < NumPartitions; i++)
                {
                    if (CurrentPartitionWeights[i] > max){
                        max = CurrentPartitionWeights[i];
                    }
                    if (CurrentPartitionWeights[i] < min){
                        min = CurrentPartitionWeights[i];
                    }
                }

                // We return the best score, updating the best assignment if we're better.
                if ((max - min) < BestScore)
                {
                    // Update solution
                    for (int i = 0; i < NumObjects; i++)
                    {
                        // Records this complete assignment as the new best; the shared array is
                        // what FindOptimalAffinity reads afterwards.
                        BestPartition[i] = CurrentPartition[i];
                    }

                    for (int i = 0; i < NumPartitions; i++)
                    {
                        BestPartitionWeights[i] = CurrentPartitionWeights[i];
                    }

                    return (max-min);
                }
                else
                {
                    return BestScore;
                }
            }
        }
    }
}
