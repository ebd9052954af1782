/*
 * Evaluates an arithmetic expression stored as a flat Fragments array of operands (variables or
 * constants) and operators, strictly left to right with no precedence, so 2 plus 3 times 4 gives
 * 20. An and or an or fragment ends one sub-expression and starts the next. GetValues writes each
 * sub-expression to its own array slot, GetAggregated folds them into one Max, Min, Avg or Total,
 * and GetValue treats the whole list as a single expression. The two channel methods report, for
 * each variable fragment, whether it is bound and whether its Format holds a pipe. The static
 * CurrentFrag is shared by all instances and overwritten at each step of every evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SamplerExpression {
    /// <summary>
    /// One token: an operand reads Var or Value depending on Class, and any other Class is an
    /// operator applied to the next operand.
    /// </summary>
    public class Fragment {
        public FragType Class;
        public SharedVariable Var;
        public float Value;

        public enum FragType {
            variable,
            constant,
            plus,
            minus,
            times,
            div,
            and,
            or
        }
    }

    public Fragment[] Fragments;
    
    static Fragment CurrentFrag;

    /// <summary>
    /// Constants and operators add nothing, so the array holds one entry per variable fragment in
    /// order, true when Var is set.
    /// </summary>
    public bool[] GetMatchedChannelSet() {
        List<bool> Answer = new List<bool>();
        foreach (Fragment fr in Fragments) {
            if (fr.Class == Fragment.FragType.variable) {
                if (fr.Var == null) {
                    Answer.Add(false);
                } else {
                    Answer.Add(true);
                }
            }
        }
        return Answer.ToArray();
    }

    /// <summary>
    /// Unbound variables are skipped here, so when any Var is null these indices no longer line up
    /// with GetMatchedChannelSet.
    /// </summary>
    public bool[] GetChannelEnumStatus() {
        List<bool> Answer = new List<bool>();
        foreach (Fragment fr in Fragments) {
            if (fr.Class == Fragment.FragType.variable && fr.Var != null) {
                if (fr.Var.Format.Contains("|")) {
                    Answer.Add(true); //will go out to multi channel lookup
                } else {
                    Answer.Add(false); //will perform in shader
                }
            }
        }
        return Answer.ToArray();
    }

    /// <summary>
    /// Workings holds the running value of the current sub-expression; each and or or folds it into
    /// Answer, and count, which starts at 1, grows once per separator to number the
    /// sub-expressions.
    /// </summary>
    public float GetAggregated(Sampler.AggregatorType Agg) {
        float Answer = 0;
        int count = 1;
        bool compare = false;
        // Sentinels let the first real value replace them; if none does, they are turned back into
        // 0 at the end.
        if (Agg == Sampler.AggregatorType.Max) Answer = float.MinValue;
        if (Agg == Sampler.AggregatorType.Min) Answer = float.MaxValue;
        float Workings = 0;
        Fragment.FragType Operator = Fragment.FragType.plus;
        float wId = 0;

        for (int i = 0; i < Fragments.Length; i++) {
            CurrentFrag = Fragments[i];
            wId = 0;
            // ok decides whether wId is applied to Workings below; operator fragments leave it
            // false.
            bool ok = false;
            switch (CurrentFrag.Class) {
                case SamplerExpression.Fragment.FragType.variable:
                    if (CurrentFrag.Var != null) {
                        wId = CurrentFrag.Var.AsFloat;
                        // Because ok is set true afterwards, a NaN reading is applied as 0 and
                        // clears compare, so unless a later operand sets compare again this
                        // sub-expression is left out of Max and Min.
                        if (float.IsNaN(wId)) {
                            ok = false;
                            wId = 0;
                            compare = false;
                        } else {
                            compare = true;
                        }
                        ok = true;
                    } else {
                        // An unbound variable applies nothing and leaves compare as it was.
                        wId = 0;
                    }
                    break;
                case SamplerExpression.Fragment.FragType.constant:
                    wId = CurrentFrag.Value;
                    ok = true;
                    // A NaN constant is skipped through ok, but compare stays true.
                    compare = true;
                    if (float.IsNaN(wId)) {
                        ok = false;
                        wId = 0;
                    }
                    break;
                default:
                    // Arithmetic operators only set how the next operand is combined.
                    Operator = CurrentFrag.Class;
                    if (Operator == Fragment.FragType.and || Operator == Fragment.FragType.or) {
                        if (compare) {
                            if (Agg == Sampler.AggregatorType.Max) {
                                if (Workings > Answer) {
                                    Answer = Workings; //replace
                                }
                            }
                            if (Agg == Sampler.AggregatorType.Min) {
                                if (Workings < Answer) {
                                    Answer = Workings; //replace
                                }
                            }
                        }
                        // Avg and Total add every sub-expression, even ones Max and Min would
                        // skip.
                        if (Agg == Sampler.AggregatorType.Avg || Agg == Sampler.AggregatorType.Total) {
                            Answer += Workings;
                        }
                        // Resetting to plus makes the next operand start the new sub-expression as
                        // 0 plus its value.
                        Operator = Fragment.FragType.plus;
                        count++;
                        Workings = 0;
                        compare = false;
                    }
                    break;
            }
            if (ok) {
                switch (Operator) {
                    case SamplerExpression.Fragment.FragType.plus:
                        Workings += wId;
                        break;
                    case SamplerExpression.Fragment.FragType.minus:
                        Workings -= wId;
                        break;
                    case SamplerExpression.Fragment.FragType.times:
                        Workings *= wId;
                        break;
                    case SamplerExpression.Fragment.FragType.div:
                        // Skipped when Workings is 0 or NaN, leaving Workings unchanged.
                        if (!float.IsNaN(Workings) && Workings != 0) {
                            Workings /= wId;
                        }
                        break;
                }
            }
        }

        // The last sub-expression has no trailing separator, so it is folded in here.
        if (compare) {
            if (Agg == Sampler.AggregatorType.Max) {
                if (Workings > Answer) {
                    Answer = Workings; //replace
                }
            }
            if (Agg == Sampler.AggregatorType.Min) {
                if (Workings < Answer) {
                    Answer = Workings; //replace
                }
            }
        }

        // Example: 2 times 3 and 4 gives sub-expressions 6 and 4, so Max 6, Min 4, Total 10 and
        // Avg 10 / 2 = 5.
        if (Agg == Sampler.AggregatorType.Min) {
            if (Answer == float.MaxValue) Answer = 0;
        } else if (Agg == Sampler.AggregatorType.Max) {
            if (Answer == float.MinValue) Answer = 0;
        } else {
            Answer += Workings;
            if (Agg == Sampler.AggregatorType.Avg) {
                Answer = Answer / count;
            }
        }

        return Answer;
    }

    /// <summary>
    /// Answers must have at least one slot per sub-expression (separators plus one), or the index
    /// throws; every slot is zeroed first so each sub-expression starts from 0 plus its first
    /// operand.
    /// </summary>
    public void GetValues(ref float[] Answers) {
        Fragment.FragType Operator = Fragment.FragType.plus;
        int AnswerId = 0;
        float wId = 0;
        for (int j = 0; j < Answers.Length; j++) {
            Answers[j] = 0;
        }
        for (int i = 0; i < Fragments.Length; i++) {
            CurrentFrag = Fragments[i];
            switch (CurrentFrag.Class) {
                case SamplerExpression.Fragment.FragType.variable:
                    if (CurrentFrag.Var != null) {
                        wId = CurrentFrag.Var.AsFloat;
                    } else {
                        wId = 0;
                    }
                    break;
                case SamplerExpression.Fragment.FragType.constant:
                    wId = CurrentFrag.Value;
                    break;
                default:
                    Operator = CurrentFrag.Class;
                    // A separator moves writing to the next slot and resets to plus.
                    if (Operator == Fragment.FragType.and || Operator == Fragment.FragType.or) {
                        AnswerId++;
                        wId = 0;
                        Operator = Fragment.FragType.plus;
                    }
                    // Operator fragments skip the apply step below.
                    continue;
            }
            switch (Operator) {
                case SamplerExpression.Fragment.FragType.plus:
                    Answers[AnswerId] += wId;
                    break;
                case SamplerExpression.Fragment.FragType.minus:
                    Answers[AnswerId] -= wId;
                    break;
                case SamplerExpression.Fragment.FragType.times:
                    Answers[AnswerId] *= wId;
                    break;
                // Unlike GetAggregated, NaN and zero divisors pass straight through here.
                case SamplerExpression.Fragment.FragType.div:
                    Answers[AnswerId] /= wId;
                    break;
            }
        }
    }

    /// <summary>
    /// Every variable fragment must have Var set, since it is read without a null check.
    /// </summary>
    public float GetValue() {
        Fragment.FragType Operator = Fragment.FragType.plus;
        float Workings = 0, wId = 0;
        for (int i = 0; i < Fragments.Length; i++) {
            CurrentFrag = Fragments[i];
            wId = 0;
            switch (CurrentFrag.Class) {
                case SamplerExpression.Fragment.FragType.variable:
                    wId = CurrentFrag.Var.AsFloat;
                    break;
                case SamplerExpression.Fragment.FragType.constant:
                    wId = CurrentFrag.Value;
                    break;
                default:
                    // An and or or is stored here like any operator but matches no case below, so
                    // operands after it are ignored until another arithmetic operator appears.
                    Operator = CurrentFrag.Class;
                    continue;
            }
            switch (Operator) {
                case SamplerExpression.Fragment.FragType.plus:
                    Workings += wId;
                    break;
                case SamplerExpression.Fragment.FragType.minus:
                    Workings -= wId;
                    break;
                case SamplerExpression.Fragment.FragType.times:
                    Workings *= wId;
                    break;
                case SamplerExpression.Fragment.FragType.div:
                    Workings /= wId;
                    break;
            }
        }
        return Workings;
    }
}
