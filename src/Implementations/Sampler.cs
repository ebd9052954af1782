/*
 * Describes one sampled quantity, either as a token list of variables and operators or, when that
 * list is empty, as an aggregate over many values. The & and | operators split the tokens into
 * sections: GetExpressionChannels counts them, and GetColourLookupTables pairs each with a display
 * mode's colour table. Prepare marks every variable required only when no such split exists, and
 * the visibility check in AllPropertiesPresent relies on Prepare having run. BuildExpression
 * converts the tokens into SamplerExpression fragments, while GetSingleValue evaluates them
 * directly, using the Working, Total and Units fields as scratch state overwritten on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Sampler {
    public string Name = "Sample";
    public AggregatorType Aggregator;

    /// <summary>
    /// True exactly when Elements has tokens, meaning GetSingleValue evaluates the expression
    /// rather than the aggregator.
    /// </summary>
    public bool intcomparison {
        get {
            if (Elements.Count > 0) return true;
            return false;
        }
    }

    public List<CalcElement> Elements;
    private float Working;

    private float Total;
    private int Units;

    public enum AggregatorType {
        None,
        Max,
        Min,
        Avg,
        Total
    }

    public void Prepare() {
        //any placed variable will be "required" - free of any "or"
        bool NoOrs = true;
        foreach (CalcElement e in Elements) {
            if (e.Act == CalcElement.Action.operation) {
                string opString = e.Content;
                if (opString == "&" || opString == "|") {
                    NoOrs = false;
                }
            }
        }
        // Only ever sets the flag, so a variable marked by an earlier call stays required after an
        // & or | is added.
        if (NoOrs) {
            foreach (CalcElement e in Elements) {
                if (e.Act == CalcElement.Action.variable) {
                    e.Required = true;
                }
            }
        }
    }

    public int GetExpressionChannels() { //how many channels of response will this calculation need (will need to pass to UI)
        int Answer = 1;
        // An aggregator always yields one channel. Otherwise each & or | opens another, so a&b|c
        // needs 3.
        if (Aggregator != AggregatorType.None) {
            return 1;
        }
        foreach (CalcElement e in Elements) {
            if (e.Act == CalcElement.Action.operation) {
                char opChar = e.Content[0];
                if (opChar == '&') {
                    Answer++;
                }
                if (opChar == '|') {
                    Answer++;
                }
            }
        }
        return Answer;
    }

    public bool IsSpecial(DisplayModeBase DMB) {
        string opString = "";
        foreach (CalcElement e in Elements) {
            if (e.Act == CalcElement.Action.variable) {
                // Keeps the first variable name seen and turns into ? once a second appears. It is
                // never reset, so for a+b only a is checked, at the + operator.
                if (opString == "") {
                    opString = e.Content;
                } else {
                    opString = "?";
                }
            } else {
                if (opString != "") {
                    foreach (DisplayModeInfo DMI in DMB.DisplayModes) {
                        if (DMI.Name == opString || DMI.Title == opString) {
                            if (DMI.Special != DisplayModeInfo.SpecialMode.none) {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        if (opString != "") {
            foreach (DisplayModeInfo DMI in DMB.DisplayModes) {
                if ((DMI.Name == opString || DMI.Title == opString) && DMI.Special != DisplayModeInfo.SpecialMode.none) {
                    return true;
                }
            }
        }
        return false;
    }

    public ColourLookupTable[] GetColourLookupTables(DisplayModeBase DMB) { //map a table to each "section" of expression
        List<ColourLookupTable> Answer = new List<ColourLookupTable>();
        string opString = "";
        foreach (CalcElement e in Elements) {
            if (e.Act == CalcElement.Action.variable) {
                if (opString == "") {
                    opString = e.Content;
                } else {
                    opString = "?"; //double variable request
                }
            }
            if (e.Act == CalcElement.Action.operation) {
                char opChar = e.Content[0];
                // Each & or | closes a section and resets the name. So a&c yields the tables of a
                // and c, while a+b&c yields one entry for the section named ?, null unless a mode
                // is named ?, then c's.
                if (opChar == '&' || opChar == '|') {
                    //summarise the operation string
                    bool ok = false;
                    foreach (DisplayModeInfo DMI in DMB.DisplayModes) {
                        if (DMI.Name == opString || DMI.Title == opString) {
                            Answer.Add(DMI.ColourLookup);
                            ok = true;
                            break;
                        }
                    }
                    if (!ok) {
                        Answer.Add(null);
                    }
                    opString = "";
                }
            }
        }

        //then one last one
        bool success = false;
        foreach (DisplayModeInfo DMI in DMB.DisplayModes) {
            if (DMI.Name == opString || DMI.Title == opString) {
                Answer.Add(DMI.ColourLookup);
                success = true;
                break;
            }
        }
        if (!success) {
            Answer.Add(null);
        }

        // The array has one entry per section, matching GetExpressionChannels when no aggregator
        // is set.
        return Answer.ToArray();
    }

    public SamplerExpression BuildExpression(ref List<SharedVariable> Props) {
        SamplerExpression Answer = new SamplerExpression();

        // Fragments are index-aligned with Elements. A variable whose name matches no entry in
        // Props keeps Var unset, and an operator outside the six handled keeps a new Fragment's
        // default Class.
        Answer.Fragments = new SamplerExpression.Fragment[Elements.Count];
        int i = -1;
        foreach (CalcElement e in Elements) {
            SamplerExpression.Fragment SE = new SamplerExpression.Fragment();
            i++;
            if (e.Act == CalcElement.Action.variable) {
                SE.Class = SamplerExpression.Fragment.FragType.variable;
                foreach (SharedVariable SP in Props) {
                    if (SP.Name == e.Content) {
                        SE.Var = SP;
                        break;
                    }
                }
                Answer.Fragments[i] = SE;
            } else if (e.Act == CalcElement.Action.operation) {
                char opChar = e.Content[0];
                if (opChar == '+') SE.Class = SamplerExpression.Fragment.FragType.plus;
                if (opChar == '-') SE.Class = SamplerExpression.Fragment.FragType.minus;
                if (opChar == '/') SE.Class = SamplerExpression.Fragment.FragType.div;
                if (opChar == '*') SE.Class = SamplerExpression.Fragment.FragType.times;
                if (opChar == '&') SE.Class = SamplerExpression.Fragment.FragType.and;
                if (opChar == '|') SE.Class = SamplerExpression.Fragment.FragType.or;
                Answer.Fragments[i] = SE;
            }
        }

        return Answer;
    }

    public Vector2 GetRange() {
        return new Vector2(0, 100); //place holder
    }

    public bool AllPropertiesPresent(ref DisplayComplexData DCD) {
        if (Elements == null || Elements.Count == 0) return true;
        
        // Operator tokens can be marked found too, but only variable tokens are checked, and every
        // one of them must match an available property name.
        bool[] Found = new bool[Elements.Count];

        foreach (string s in DCD.PropertiesAvailable) {
            for (int i = 0; i < Elements.Count; i++) {
                if (Elements[i].Content == s) {
                    Found[i] = true;
                }
            }
        }

        for (int i = 0; i < Elements.Count; i++) {
            if (Elements[i].Act == CalcElement.Action.variable) {
                if (!Found[i]) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only visible variables count. It fails if a Required variable is missing, and otherwise
    /// needs at least one variable found. For a|b with only b visible the result is true, with
    /// neither it is false, and a token list with no variables also gives false.
    /// </summary>
    public bool AllPropertiesPresent(ref SharedVariable[] Lst) {
        if (Elements == null || Elements.Count == 0) return true;

        bool[] Found = new bool[Elements.Count];

        foreach (SharedVariable s in Lst) {
            if (s.Visible) {
                for (int i = 0; i < Elements.Count; i++) {
                    if (Elements[i].Content == s.Name) {
                        Found[i] = true;
                    }
                }
            }
        }
        bool NonInverted = false;
        for (int i = 0; i < Elements.Count; i++) {
            if (Elements[i].Act == CalcElement.Action.variable) {
                if (Found[i]) {
                    NonInverted = true;
                } else {
                    if (Elements[i].Required) {
                        return false;
                    }
                }
            }
        }

        return NonInverted;
    }

    public float GetSingleValue(SharedVariable[] Props) {
        // A single property is returned as it stands, whatever Elements holds.
        if (Props.Length == 1) {
            return Props[0].AsFloat;
        } else {
            if (Elements.Count > 0) {
                Total = 0;
                Units = 0;
                CalcElement currentOperation = null;
                // Evaluates strictly left to right with no precedence, so for a+b*c with 1, 2 and
                // 3 the result is (1+2)*3 = 9. A variable missing from Props counts as 0, and
                // division follows float rules, so dividing by 0 gives infinity or NaN.
                foreach (CalcElement e in Elements) {
                    if (e.Act == CalcElement.Action.operation) {
                        currentOperation = e;
                    } else {
                        Working = 0;
                        foreach (SharedVariable SP in Props) {
                            if (SP.Name == e.Content) {
                                Working = SP.AsFloat;
                                break;
                            }
                        }
                        if (currentOperation == null) {
                            Total = Working;
                        } else {
                            // An operator applies to the variable after it. A , or . skips that
                            // variable, and & or | match no case, so for a&b the result is a.
                            switch (currentOperation.Content[0]) {
                                case ',':
                                    continue;
                                case '.':
                                    continue;
                                case '-':
                                    Total -= Working;
                                    break;
                                case '+':
                                    Total += Working;
                                    break;
                                case '/':
                                    Total /= Working;
                                    break;
                                case '*':
                                case 'x':
                                    Total *= Working;
                                    break;
                            }
                        }
                    }
                }
                return Total;
            } else {
                // With no Elements the Aggregator decides. An empty Props gives float.MinValue for
                // Max, float.MaxValue for Min, NaN for Avg from 0/0 and 0 for Total, and an
                // Aggregator of None gives 0.
                if (Aggregator == AggregatorType.Max) {
                    Total = float.MinValue;
                    foreach (SharedProperty SP in Props) {
                        Working = SP.AsFloat;
                        if (Working > Total) {
                            Total = Working;
                        }
                    }
                    return Total;
                } else if (Aggregator == AggregatorType.Min) {
                    Total = float.MaxValue;
                    foreach (SharedProperty SP in Props) {
                        Working = SP.AsFloat;
                        if (Working < Total) {
                            Total = Working;
                        }
                    }
                    return Total;
                } else if (Aggregator == AggregatorType.Avg) {
                    Total = 0;
                    Units = 0;
                    foreach (SharedProperty SP in Props) {
                        Total += SP.AsFloat;
                        Units++;
                    }
                    return (Total / Units);
                } else if (Aggregator == AggregatorType.Total) {
                    Total = 0;
                    Units = 0;
                    foreach (SharedProperty SP in Props) {
                        Total += SP.AsFloat;
                        Units++;
                    }
                    return Total;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Required starts false and is set only by Prepare; the second AllPropertiesPresent overload
    /// reads it.
    /// </summary>
    public class CalcElement {
        public CalcElement(Action A, string C) {
            Act = A;
            Content = C;
        }
        
        public Action Act;
        public string Content;
        public bool Required;

        public enum Action {
            operation,
            variable
        }
    }
}
