/*
 * Evaluates postfix token expressions against a store of user definitions. The public entry points
 * (Numeric, Symbolic, NumericEI, Number) run Common. Common reduces special functions right to
 * left in SimpleDecisionBack, records each ← assignment through SimpleDecisionForward and
 * ParamAdd, inserts definitions with ParamWizard.Alternative, then reduces again. ParamAdd updates
 * two stores: values, built only from assignments made on this instance, and param, the wizard
 * used for insertion, which it may replace with a longer copy. Loop functions re-enter the same
 * pipeline on every pass, so an assignment in a loop body changes param before the next condition
 * test.
 */
using System;
using ioman;
using BelreRex;

namespace BelreRex
{
    public class Decision
    {
        /// <summary>
        /// Definitions used for insertion. Common overwrites it with its argument, and ParamAdd may
        /// null entries in it or replace it with a new, longer ParamWizard.
        /// </summary>
        public ParamWizard param;
        public EquImage[] img;
        /// <summary>
        /// Definitions created by ParamAdd on this instance, with the newest at the end. It stays
        /// null until the first assignment.
        /// </summary>
        public ParamWizard values = null;
        public bool sync = false;
        
        /// <summary>
        /// Lazily built constant: the field starts at zero and the getter builds the value on the
        /// first read while the field still compares equal to zero. ei and cpr below follow the
        /// same pattern with complex values.
        /// </summary>
        static TDrob CP = (TDrob)0d;
        public static TDrob cp
        {
            get
            {
                if (CP == (TDrob)0d) CP = new TDrob(new TDouble(1375102d), new TDouble(78787541d));
                return CP;
            }
        }
        static TComplex EI = (TComplex)0d;
        public static TComplex ei
        {
            get
            {
                if (EI == (TComplex)0d) EI = new TComplex(new TDrob(new TDouble(4779840d), new TDouble(8846603d)), new TDrob(new TDouble(2158055d), new TDouble(2564622d)));
                return EI;
            }
        }
        static TComplex CPR = (TComplex)0d;
        public static TComplex cpr
        {
            get
            {
                if (CPR == (TComplex)0d) CPR = new TComplex(new TDrob(new TDouble(857374503d), new TDouble(14964008d)), new TDrob(new TDouble(0d), new TDouble(1d)));
                return CPR;
            }
        }
        /// <summary>
        /// Stores one assignment. opz[0] is the target in postfix: a single name, a function name
        /// preceded by its parameter names, or an element target ending in Functions[48]. opz[1] is
        /// the right-hand side. When both is true, param is updated as well as values.
        /// </summary>
        public void ParamAdd(OPZAlg[] opz, bool both)
        {
            // When the target has more than one token, every definition in param named like one of
            // the leading tokens is nulled. Otherwise NumericEI below would insert outer values
            // for the parameter names. Element targets are exempt.
            if (opz[0].arr.Length > 1)
                for (int i = 0; i < param.pars.Length; i++)
                    for (int j = 0; j < opz[0].arr.Length - 1; j++)
                        if (param.pars[i] != null && param.pars[i].equ == opz[0].arr[j].equ &&
                            opz[0].arr[opz[0].arr.Length - 1].equ != ioman.LangSelection.Functions[48]) param.pars[i] = null;

            // The right-hand side is reduced now. A numeric result becomes one operand and a
            // symbolic result becomes its reduced tokens. When both attempts fail, NumericEI
            // returns null and the raw tokens are kept.
            opz[1].arr = NumericEI(opz[1].arr, param) ?? opz[1].arr;
                                                                
            int index = 0;
            int it = 0;
            bool exit = false;
            if (values != null)
            {
                it = values.pars.Length - 1;
                // The newest matching entry in values wins. A match needs the same type and name
                // and, for functions, the same parameter count, so f(x) and f(x,y) are separate
                // entries.
                for (; it >= 0; it--)
                    if (opz[0].arr[0].type == values.pars[it].type)
                        if (values.pars[it].type != EquType.Function || opz[0].arr[0].rev == values.pars[it].var.Length)
                            if (opz[0].arr[0].equ == values.pars[it].equ)
                            {
                                values.pars[it].ans = opz[1].arr;
                                exit = true;
                                index = it;
                                break;
                            }
            }
            // This is a copy of values with one extra slot at the end when nothing matched, and
            // index is the slot that gets written. Example: with 3 entries and no match, the copy
            // has 4 slots and index is 3.
            ParamWizard tempParams = new ParamWizard(new Parametr[(values != null ? values.pars.Length : 0) + (exit ? 0 : 1)]);
            index = exit ? index : tempParams.pars.Length - 1;
            for (int i = 0; i < tempParams.pars.Length - (exit ? 0 : 1); i++) tempParams.pars[i] = values.pars[i];
            // Element assignment: the last token is Functions[48] taking three values. The matrix
            // name is the first token, and the row and column are the two tokens before the last.
            if (opz[0].arr[opz[0].arr.Length - 1].rev == 3 && opz[0].arr[opz[0].arr.Length - 1].type == EquType.Function && opz[0].arr[opz[0].arr.Length - 1].equ == ioman.LangSelection.Functions[48])
            {
                // Only the newest definition of that name whose value is a single matrix operand
                // is used.
                for (int i = param.pars.Length - 1; i >= 0; i--) if (param.pars[i] != null && param.pars[i].equ == opz[0].arr[0].equ && param.pars[i].ans != null && param.pars[i].ans.Length == 1 && param.pars[i].ans[0].num != null && param.pars[i].ans[0].num.type == EquVar.TMatrix)
                    {
                        // Both indices are evaluated, converted with Convert.ToInt16 and made
                        // zero-based. Example: row 2, column 3 writes unit[1,2]. An index outside
                        // the matrix throws from the array access.
                        int y = Convert.ToInt16(Number(new EquImage[] { opz[0].arr[opz[0].arr.Length - 3] }, param).ToDouble()) - 1;
                        int x = Convert.ToInt16(Number(new EquImage[] { opz[0].arr[opz[0].arr.Length - 2] }, param).ToDouble()) - 1;
                        TMatrix mtrx = (TMatrix)param.pars[i].ans[0].num.obj, tmp;
                        // The matrix is copied element by element so the stored matrix object is
                        // not changed. The edited copy becomes the new definition.
                        tmp = new TMatrix(new TComplex[mtrx.unit.GetLength(0), mtrx.unit.GetLength(1)]);
                        for (int k = 0; k < mtrx.unit.GetLength(1); ++k)
                            for (int l = 0; l < mtrx.unit.GetLength(0); ++l)
                                tmp.unit[l, k] = new TComplex(mtrx.unit[l, k].Re, mtrx.unit[l, k].Im);
                        tmp.unit[y, x] = new TComplex((TComplex)Number(opz[1].arr, param));
                        tempParams.pars[index] = new Parametr(opz[0].arr[0].equ, new EquImage[] { new EquImage((TNumber)tmp, EquType.Operand, 0) });
                        break;
                    }
                // an element of an undefined matrix defines nothing: the matrix stays undefined
                if (tempParams.pars[index] == null) return;
            }
            else if (opz[0].arr.Length > 1)
            {
                // Function definition: every target token but the last is a parameter name, and
                // the last is the function name. Example: tokens x y f give name f with vars [x,
                // y].
                string[] vars = new string[opz[0].arr.Length - 1];
                for (int i = 0; i < opz[0].arr.Length - 1; i++) vars[i] = opz[0].arr[i].equ;
                tempParams.pars[index] = new Parametr(opz[0].arr[opz[0].arr.Length - 1].equ, opz[1].arr, vars, EquType.Function);
            }
            else tempParams.pars[index] = new Parametr(opz[0].arr[opz[0].arr.Length - 1].equ, opz[1].arr);
            values = tempParams;
            if (both)
            {
                exit = false;
                // Every matching definition in param receives the new body. The loop has no break,
                // and all matches share the same array. When none matches, a copy is appended in
                // the last slot, where lookups that search newest first find it.
                if (param != null)
                    for (int i = 0; i < param.pars.Length; i++)
                        if (param.pars[i] != null && opz[0].arr[0].type == param.pars[i].type)
                            if (param.pars[i].type != EquType.Function || opz[0].arr[0].rev == param.pars[i].var.Length)
                                if (opz[0].arr[0].equ == param.pars[i].equ)
                                {
                                    param.pars[i].ans = tempParams.pars[index].ans;
                                    exit = true;
                                }
                if (!exit)
                {
                    ParamWizard tempParam = new ParamWizard(new Parametr[(param != null ? param.pars.Length : 0) + 1]);
                    tempParam.pars[tempParam.pars.Length - 1] = new Parametr(tempParams.pars[index].equ, tempParams.pars[index].ans, 
                        tempParams.pars[index].var, tempParams.pars[index].type);
                    for (int i = 0; i < tempParam.pars.Length - 1; i++) tempParam.pars[i] = param.pars[i];
                    param = tempParam;
                }
            }
        }
        public Decision()
        {
        }
        /// <summary>
        /// The first pass runs loops, conditionals and the other special functions, so assignments
        /// inside them reach param before the ← tokens left in the expression are recorded.
        /// Alternative then inserts definitions, and the second pass reduces special functions that
        /// only appear after insertion.
        /// </summary>
        protected EquImage[] Common(EquImage[] image, ParamWizard parm)
        {
            param = parm;
            return SimpleDecisionBack(param.Alternative(SimpleDecisionForward(SimpleDecisionBack(image, param), param)), param);
        }
        /// <summary>
        /// Returns the result as text. Any exception becomes err{message} instead of propagating.
        /// </summary>
        public string Numeric(EquImage[] image, ParamWizard param)
        {
            try
            {
                image = Common(image, param);
                Equ e = new Equ();
                // An expression ending in Functions[1] goes to GraphicsDecision instead of numeric
                // evaluation.
                if (image[image.Length - 1].equ == ioman.LangSelection.Functions[1]) return e.GraphicsDecision(image);
                // For Functions[45], the last token is swapped for xy2pol on a copy, and the
                // answer's two parts are rebuilt in polar form. Example: Functions[41] followed by
                // {2;0.5} becomes 2*(cos{0.5}+i*sin{0.5}).
                if (image[image.Length - 1].equ == ioman.LangSelection.Functions[45])
                {
                    EquImage[] im = new EquImage[image.Length];
                    for (int i = 0; i < image.Length; i++) im[i] = new EquImage(image[i].equ, image[i].num, image[i].type, image[i].rev);
                    im[im.Length - 1] = new EquImage("xy2pol", EquType.Function, 1);
                    string[] ans = e.EquDecision(im).Replace(ioman.LangSelection.Functions[41] + "{", "").Replace("}", "").Split(';');
                    return ans[0] + "*(cos{" + ans[1] + "}+" + "i*sin{" + ans[1] + "})";
                }
                return e.EquDecision(image);
            }
            catch (Exception ex)
            { return "err{" + ex.Message + "}"; }
        }
        /// <summary>
        /// Runs the same pipeline and prints the reduced tokens through OPZAlg without numeric
        /// evaluation.
        /// </summary>
        public string Symbolic(EquImage[] image, ParamWizard param)
        {
            try
            {
                image = Common(image, param);
                return new OPZAlg(image).ToString();
            }
            catch (Exception ex)
            { return "err{" + ex.Message + "}"; }
        }
        /// <summary>
        /// Returns a numeric value as one operand when possible, else the reduced symbolic tokens,
        /// else null. The fallback uses the tokens from Common if Common finished, otherwise the
        /// input tokens.
        /// </summary>
        public EquImage[] NumericEI(EquImage[] image, ParamWizard param)
        {
            try
            {
                image = Common(image, param);
                return new EquImage[] { new EquImage(new Equ().EquDecisionTN(image), EquType.Operand, 0) };
            }
            catch
            {
                try
                {
                    return new OPZAlg(image).ToSymEI();
                }
                catch { return null; }
            }
        }
        /// <summary>
        /// Same as NumericEI, but the final failure is thrown. A failing loop body or step
        /// therefore stops the loop and the whole evaluation.
        /// </summary>
        public EquImage[] NumericEIInternal(EquImage[] image, ParamWizard param)
        {
            try
            {
                image = Common(image, param);
                return new EquImage[] { new EquImage(new Equ().EquDecisionTN(image), EquType.Operand, 0) };
            }
            catch
            {
                try
                {
                    return new OPZAlg(image).ToSymEI();
                }
                catch { throw new Exception(); }
            }
        }
        /// <summary>
        /// Full pipeline with definitions inserted. Returns null on any failure.
        /// </summary>
        public TNumber Number(EquImage[] image, ParamWizard param)
        {
            try
            {
                image = Common(image, param);
                return new Equ().EquDecisionTN(image);
            }
            catch { return null; }
        }
        /// <summary>
        /// Evaluates the tokens as given, with no insertion or reduction. Returns null on failure.
        /// </summary>
        public TNumber Number(EquImage[] image)
        {
            try
            {
                return new Equ().EquDecisionTN(image);
            }
            catch { return null; }
        }

        /// <summary>
        /// Same as Number(image), but exceptions reach the caller.
        /// </summary>
        public TNumber NumberIntegral(EquImage[] image)
        {
            return new Equ().EquDecisionTN(image);
        }

        public static Random random = new Random();
        /// <summary>
        /// Walks the tokens right to left. Each special function token, matched by name and
        /// argument count, is replaced together with its arguments by the result it computes. Loop
        /// functions leave no tokens behind.
        /// </summary>
        public EquImage[] SimpleDecisionBack(EquImage[] value, ParamWizard param)
        {
            EquImage[] eq = value;
            Dif d = new Dif();
            for (int i = eq.Length - 1; i > 0; i--) if (eq[i].type == EquType.Function)
                {
                    if (eq[i].equ == ioman.LangSelection.Functions[73] && eq[i].rev == 2 ||
                       eq[i].equ == ioman.LangSelection.Functions[71] && eq[i].rev == 4 ||
                       eq[i].equ == ioman.LangSelection.Functions[0] && eq[i].rev == 2 ||
                       eq[i].equ == ioman.LangSelection.Functions[68] && eq[i].rev == 3 ||
                       eq[i].equ == ioman.LangSelection.Functions[2] && eq[i].rev == 1 ||
                       eq[i].equ == ioman.LangSelection.Functions[53] && eq[i].rev == 4 ||
                       eq[i].equ == ioman.LangSelection.Functions[54] && eq[i].rev == 4 ||
                       eq[i].equ == ioman.LangSelection.Functions[44] && eq[i].rev == 4 ||
                       eq[i].equ == ioman.LangSelection.Functions[70] && eq[i].rev == 2)
                    {
                        // Argument splitting: minus tracks how many values are still needed, and
                        // each token adds rev - 1. When minus falls to plus - 1, tokens j to lasts
                        // form one complete argument, filled from the last argument backward.
                        // Example: a b F with F taking 2 gives [b], then [a], and l, the count of
                        // consumed tokens, is 2.
                        OPZAlg[] variables = new OPZAlg[eq[i].rev];
                        int minus = eq[i].rev;
                        int plus = eq[i].rev;
                        int lasts = i - 1;
                        int varCnt = variables.Length - 1;
                        int l = 0;
                        for (int j = i - 1; j >= 0; j--)
                        {
                            minus += eq[j].rev - 1;
                            if (minus == plus - 1)
                            {
                                variables[varCnt] = new OPZAlg(new EquImage[lasts - j + 1]);
                                for (int q = j, p = 0; q <= lasts; q++, p++, l++) variables[varCnt].arr[p] = eq[q];
                                plus--;
                                varCnt--;
                                lasts = j - 1;
                            }
                            if (minus <= 0) break;
                        }
                        EquImage[] tempValue = null;
                            if (eq[i].equ == ioman.LangSelection.Functions[2])
                            {
                                // The argument is reduced first and then simplified symbolically.
                                tempValue = d.SymbolSimplify(this.SimpleDecisionBack(variables[0].arr, param));
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[68])
                            {
                                // The first argument is given all definitions, and the tokens
                                // IfFunction returns are reduced again.
                                variables[0].arr = param.Alternative(variables[0].arr);
                                tempValue = this.SimpleDecisionBack(d.IfFunction(variables), param);
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[70])
                            {
                                // Every definition is inserted except the name given as the second
                                // argument, which stays free for NumericSolve.
                                variables[0].arr = param.Alternative(variables[0].arr, new EquImage[] { variables[1].arr[0] });
                                tempValue = new EquImage[] { new EquImage(d.NumericSolve(variables), EquType.Operand, 0) };
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[0])
                            {
                                // Same exclusion of the second argument. The reduced first
                                // argument goes to DifDec, and its dif tokens become the result.
                                variables[0].arr = SimpleDecisionBack(param.Alternative(variables[0].arr, new EquImage[] { variables[1].arr[0] }), param);
                                tempValue = d.DifDec(variables).dif.arr;
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[44])
                            {
                                // Only the first argument keeps the second argument's name free.
                                // The last two arguments are fully substituted before
                                // NumericIntegration.
                                variables[0].arr = SimpleDecisionBack(param.Alternative(variables[0].arr, new EquImage[] { variables[1].arr[0] }), param);
                                variables[2].arr = param.Alternative(variables[2].arr);
                                variables[3].arr = param.Alternative(variables[3].arr);
                                tempValue = new EquImage[] { new EquImage(d.NumericIntegration(variables), EquType.Operand, 0) };
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[53])
                            {
                                // The first argument is reduced but gets no insertion here. The
                                // flag passed to SymbolIteration is the only difference from the
                                // next branch.
                                variables[0].arr = SimpleDecisionBack(variables[0].arr, param);
                                variables[2].arr = param.Alternative(variables[2].arr);
                                variables[3].arr = param.Alternative(variables[3].arr);
                                tempValue = d.SymbolIteration(variables, true);
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[54])
                            {
                                variables[0].arr = SimpleDecisionBack(variables[0].arr, param);
                                variables[2].arr = param.Alternative(variables[2].arr);
                                variables[3].arr = param.Alternative(variables[3].arr);
                                tempValue = d.SymbolIteration(variables, false);
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[71])
                            {
                                // Loops act only through param and leave nothing in the
                                // expression.
                                ForIteration(variables);
                                tempValue = new EquImage[] { };
                            }
                            else if (eq[i].equ == ioman.LangSelection.Functions[73])
                            {
                                WhileIteration(variables);
                                tempValue = new EquImage[] { };
                            }

                        // Splice: tokens before the arguments, then the result, then everything
                        // after the function token. i moves to the last inserted token, so the
                        // decrement continues through the inserted tokens. For an empty result,
                        // the next token examined is the one before the removed arguments.
                        EquImage[] temp = new EquImage[eq.Length + tempValue.Length - 1 - l];
                        int k = 0;
                        for (k = 0; k < i - l; k++) temp[k] = eq[k];
                        for (int p = 0; p < tempValue.Length; p++, k++) temp[k] = tempValue[p];
                        for (int p = i + 1; p < eq.Length; p++, k++) temp[k] = eq[p];
                        i += Math.Max(tempValue.Length, 1) - 1 - l;
                        eq = temp;
                    }
                }
                else if (eq[i].type == EquType.Operand)
                {
                    // A # operand or a $ operator aborts the whole evaluation with a message from
                    // LanguageCanvas.
                    if (eq[i].equ == "#") throw new Exception(ioman.LangSelection.LanguageCanvas[0]);
                }
                else if (eq[i].type == EquType.Operator && eq[i].equ == "$") throw new Exception(ioman.LangSelection.LanguageCanvas[1]);
            return eq;
        }
        /// <summary>
        /// value holds four arguments: an initializer, a condition, a step and a body. The
        /// initializer's first and last tokens are replaced by 0 and +, so i 1 ← evaluates as 0 1 +
        /// to the start value 1. That value is stored under the original first token in both values
        /// and param.
        /// </summary>
        public void ForIteration(OPZAlg[] value)
        {
            double it;
            // Captured before the first token is overwritten below.
            EquImage itVar = new EquImage(value[0].arr[0].equ, value[0].arr[0].type, value[0].arr[0].rev);
            EquImage[] stats;
            try
            {
                value[0].arr[0] = new EquImage((TNumber)0d, EquType.Operand, 0);
                value[0].arr[value[0].arr.Length - 1] = new EquImage("+", EquType.Operator, 2);
                it = Number(value[0].arr).ToDouble();
                ParamAdd(new OPZAlg[] { new OPZAlg(new EquImage[] { new EquImage(itVar.equ, itVar.type, itVar.rev) }), new OPZAlg(new EquImage[] { new EquImage((TNumber)it, EquType.Operand, 0) }) }, true);
            }
            catch { throw new Exception(ioman.LangSelection.LanguageCanvas[5]); }
            // Repeats while the condition, with definitions inserted, compares equal to 1. The
            // body runs before the step, and both change param through the assignments they
            // contain.
            while (Number(param.Alternative(value[1].arr)) == (TNumber)1d)
            {
                // Special functions in the body are reduced first. Any tokens left are evaluated
                // for their assignments, and the value is discarded.
                stats = SimpleDecisionBack(value[3].arr, param);
                if (stats != null && stats.Length > 0) NumericEIInternal(stats, param);
                NumericEIInternal(value[2].arr, param);
            }
        }
        /// <summary>
        /// value[0] is the condition and value[1] the body. The test and body handling match
        /// ForIteration, with no initializer or step.
        /// </summary>
        public void WhileIteration(OPZAlg[] value)
        {
            while (Number(param.Alternative(value[0].arr)) == (TNumber)1d)
            {
                EquImage[] stats = SimpleDecisionBack(value[1].arr, param);
                if (stats != null && stats.Length > 0) NumericEIInternal(stats, param);
            }
        }
        /// <summary>
        /// Walks left to right and records each ← through ParamAdd, with the first argument as
        /// target and the second as value. The tokens are returned unchanged, and an earlier
        /// assignment is already in param when a later right-hand side is reduced.
        /// </summary>
        public EquImage[] SimpleDecisionForward(EquImage[] value, ParamWizard param)
        {
            EquImage[] eq = value;
            for (int i = 0; i < eq.Length; i++) if (eq[i].equ == "←")
                {
                    OPZAlg[] variables = new OPZAlg[eq[i].rev];
                    int minus = eq[i].rev;
                    int plus = eq[i].rev;
                    int lasts = i - 1;
                    int varCnt = variables.Length - 1;
                    int l = 0;
                    for (int j = i - 1; j >= 0; j--)
                    {
                        minus += eq[j].rev - 1;
                        if (minus == plus - 1)
                        {
                            variables[varCnt] = new OPZAlg(new EquImage[lasts - j + 1]);
                            for (int k = j, p = 0; k <= lasts; k++, p++, l++) variables[varCnt].arr[p] = eq[k];
                            plus--;
                            varCnt--;
                            lasts = j - 1;
                        }
                        if (minus <= 0) break;
                    }
                    ParamAdd(variables, true);
                }
            return eq;
        }
    }
}
