/*
 * Registers a Cell block's explicit and implicit variables in the pool and, in a later call,
 * evaluates them; Register must run first, since Calculate iterates the pool's variable keys that
 * registration fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Math.Nodes;
using Pelrenia.Objects;
using Pelrenia.Objects.Atoms;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Registers the explicit and implicit variables of a Cell block and evaluates them.
    /// </summary>
    internal static class CellTextVariables
    {
        /// <summary>
        /// Explicit variables take pool indices from their list position upward and implicit ones
        /// from -1 downward, each bumped until the pool accepts it, so the two kinds never share a
        /// key.
        /// </summary>
        internal static void Register(IPelreniaTextServices pelreniaTextServices, string text, Pools pools)
        {
            List<VariableFields> explicitVariables = pelreniaTextServices.ReadVariableExplicit(text, pools);
            for (int i = 0; i < explicitVariables.Count; i++)
            {
                VariableFields fields = explicitVariables[i];
                // A blank identifier is reported with code 1240 and not added.
                if (string.IsNullOrWhiteSpace(fields.Identifier))
                {
                    pools.ErrorsWrite(fields.Line, 1240, fields.Identifier, "Variable identifier is empty");
                    continue;
                }
                // Each occurrence of a duplicated identifier reports code 3300, yet every
                // occurrence is still added under its own index.
                if (explicitVariables.Count(f => f.Identifier == fields.Identifier) > 1)
                {
                    pools.ErrorsWrite(fields.Line, 3300, fields.Identifier, "");
                }

                Variable variable = new Variable(fields);
                pools.BuildNode(variable);
                variable.SetIndexPool(i);
                while (!pools.VariablesTryAdd(variable)) variable.SetIndexPool(variable.IndexPoolVar + 1);
            }

            List<VariableFields> implicitVariables = pelreniaTextServices.ReadVariableImplicit(text, pools);
            for (int i = 0; i < implicitVariables.Count; i++)
            {
                // Blank implicit identifiers are skipped without an error.
                if (string.IsNullOrWhiteSpace(implicitVariables[i].Identifier)) continue;
                Variable variable = new Variable(implicitVariables[i]);
                pools.BuildNode(variable);
                variable.SetIndexPool(-(i + 1));
                while (!pools.VariablesTryAdd(variable)) variable.SetIndexPool(variable.IndexPoolVar - 1);
            }

            pools.VariablesProcessKeyList();
        }

        internal static void Calculate(Pools pools)
        {
            // Dependencies are rebuilt for every non-null variable before CalculeAllVariables
            // evaluates them all.
            foreach (int key in pools.VariableKeys)
            {
                if (pools.VariablesIsNull(key)) continue;
                Variable variable = pools.VariablesRead(key);
                variable.ClearDependence();
                variable.ProcessDependence();
                pools.BuildNode(variable);
            }
            pools.CalculeAllVariables();
        }
    }
}
