/*
 * Holds a list of definitions and inserts them into postfix token arrays. Alternative first
 * expands calls of user functions with VarInserter and then replaces variable names by their
 * values with ParamInserter, doing both in each stored definition and then in the given
 * expression. A definition at position i is expanded only with the definitions before it, while
 * the expression uses all of them. Lookups prefer the newest match. Stored definitions are
 * rewritten in place and stay expanded after the call.
 */
namespace BelreRex
{
    public class ParamWizard
    {
        public ParamWizard(Parametr[] pars)
        {
            this.pars = pars;
        }
        /// <summary>
        /// Entries may be null, and every loop skips them. Newer definitions sit at higher indices.
        /// </summary>
        public Parametr[] pars;
        public EquImage[] Alternative(EquImage[] value)
        {
            excluded = null;
            // Passing i as the count limits each definition to the ones stored before it, so later
            // definitions build on earlier ones.
            for (int i = 0; i < pars.Length; i++) if (pars[i] != null) pars[i].ans = VarInserter(pars[i].ans, i);
            value = VarInserter(value, pars.Length);
            for (int i = 0; i < pars.Length; i++) if (pars[i] != null) pars[i].ans = ParamInserter(pars[i].ans, i);
            return ParamInserter(value, pars.Length);
        }
        /// <summary>
        /// Names that ParamInserter leaves alone. They are set only for the final step of the
        /// two-argument Alternative.
        /// </summary>
        private EquImage[] excluded = null;
        /// <summary>
        /// Same as Alternative(value), but excluded applies only to insertion into value, not when
        /// the stored definitions are rewritten. Example: excluding x keeps x free in an expression
        /// for a solver even when x has a value.
        /// </summary>
        public EquImage[] Alternative(EquImage[] value, EquImage[] excluded)
        {
            this.excluded = null;
            for (int i = 0; i < pars.Length; i++) if (pars[i] != null) pars[i].ans = VarInserter(pars[i].ans, i);
            value = VarInserter(value, pars.Length);
            for (int i = 0; i < pars.Length; i++) if (pars[i] != null) pars[i].ans = ParamInserter(pars[i].ans, i);
            this.excluded = excluded;
            return ParamInserter(value, pars.Length);
        }
        /// <summary>
        /// Replaces each call of a defined function with a copy of its body, in which every
        /// parameter name is replaced by the matching argument's tokens.
        /// </summary>
        private EquImage[] VarInserter(EquImage[] value, int paramCount)
        {
            for (int j = value.Length - 1; j >= 0; j--)
            {
                for (int i = paramCount - 1; i >= 0; i--)
                {
                    // A match needs the same name and type and an argument count equal to the
                    // parameter count. Searching i downward picks the newest definition.
                    if (pars[i] != null && value[j].equ == pars[i].equ && value[j].type == pars[i].type && pars[i].var != null && value[j].rev == pars[i].var.Length)
                    {
                        // Arguments are split the same way as in Decision.SimpleDecisionBack. l
                        // counts the argument tokens consumed.
                        OPZAlg[] variables = new OPZAlg[pars[i].var.Length];
                        int minus = value[j].rev;
                        int plus = value[j].rev;
                        int lasts = j - 1;
                        int varCnt = variables.Length - 1;
                        int l = 0;
                        for (int k = j - 1; k >= 0; k--)
                        {
                            minus += value[k].rev - 1;
                            if (minus == plus - 1)
                            {
                                variables[varCnt] = new OPZAlg(new EquImage[lasts - k + 1]);
                                int m = k;
                                for (int n = 0; m <= lasts; m++, n++, l++) variables[varCnt].arr[n] = value[m];
                                plus--;
                                varCnt--;
                                lasts = k - 1;
                            }
                            if (minus <= 0) break;
                        }
                        // The definitions are copied so that inserting arguments does not change
                        // the stored body.
                        Parametr[] parms = new Parametr[pars.Length];
                        for (int k = 0; k < pars.Length; k++) if (pars[k] != null)
                            {
                                EquImage[] tempCopy = new EquImage[pars[k].ans.Length];
                                string[] vars = null;
                                if (pars[k].var != null)
                                {
                                    vars = new string[pars[k].var.Length];
                                    for (int m = 0; m < vars.Length; m++) vars[m] = pars[k].var[m];
                                }
                                for (int m = 0; m < tempCopy.Length; m++) tempCopy[m] = new EquImage(pars[k].ans[m].equ, pars[k].ans[m].num, pars[k].ans[m].type, pars[k].ans[m].rev);
                                parms[k] = new Parametr(pars[k].equ, tempCopy, vars, pars[k].type);
                            }
                        // Each body token equal to a parameter name is replaced by that argument's
                        // tokens. k then skips past them, so names inside an argument are not
                        // substituted again. Example: body x x * with var x and argument 3 becomes
                        // 3 3 *.
                        for (int k = 0; k < parms[i].ans.Length; k++)
                        {
                            for (int m = 0; m < parms[i].var.Length; m++)
                            {
                                if (parms[i].ans[k].equ == parms[i].var[m])
                                {
                                    EquImage[] tempParmEqus = new EquImage[parms[i].ans.Length + variables[m].arr.Length - 1];
                                    int z = 0;
                                    for (z = 0; z < k; z++) tempParmEqus[z] = parms[i].ans[z];
                                    int h = 0;
                                    for (; h < variables[m].arr.Length; h++, z++) tempParmEqus[z] = variables[m].arr[h];
                                    int y = k + 1;
                                    for (; z < tempParmEqus.Length; z++, y++) tempParmEqus[z] = parms[i].ans[y];
                                    parms[i].ans = tempParmEqus;
                                    k += variables[m].arr.Length - 1;
                                    break;
                                }
                            }
                        }
                        // The expanded body replaces the arguments and the call token. j moves to
                        // its last token, so the scan continues through the body and expands
                        // nested calls.
                        EquImage[] tempEqus = new EquImage[value.Length + parms[i].ans.Length - 1 - l];
                        int o = 0;
                        for (o = 0; o < j - l; o++) tempEqus[o] = value[o];
                        for (int p = 0; p < parms[i].ans.Length; p++, o++) tempEqus[o] = parms[i].ans[p];
                        for (int p = j + 1; p < value.Length; p++, o++) tempEqus[o] = value[p];
                        j += parms[i].ans.Length - 1 - l;
                        value = tempEqus;
                        break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Replaces each operand token named like an operand definition with that definition's
        /// tokens, checking the newest definition first.
        /// </summary>
        private EquImage[] ParamInserter(EquImage[] value, int paramCount)
        {
            for (int j = value.Length - 1; j >= 0; j--)
            {
                for (int i = paramCount - 1; i >= 0; i--)
                {
                    if (pars[i] != null && value[j].equ != null)
                    {
                        // Excluded names are never replaced.
                        if (excluded != null)
                        {
                            bool skip = false;
                            for (int l = 0; l < excluded.Length; l++) if (excluded[l] != null && excluded[l].equ == value[j].equ)
                                { 
                                    skip = true;
                                    break;
                                }
                            if (skip) continue;
                        } 
                        if (value[j].equ == pars[i].equ && value[j].type == EquType.Operand && pars[i].type == EquType.Operand)
                        {
                            // In an expression ending with Functions[1], x is not replaced.
                            if (value[value.Length - 1].type == EquType.Function && value[value.Length - 1].equ == ioman.LangSelection.Functions[1] && pars[i].type == EquType.Operand && pars[i].equ == "x") continue;
                            // Inserted tokens occupy j and the positions after it, so the leftward
                            // scan does not revisit them. Names inside a value are expanded only
                            // because Alternative rewrote the stored definitions beforehand.
                            EquImage[] tempEqus = new EquImage[value.Length + pars[i].ans.Length - 1];
                            int k = 0;
                            for (k = 0; k < j; k++) tempEqus[k] = value[k];
                            for (int l = 0; l < pars[i].ans.Length; l++, k++) tempEqus[k] = pars[i].ans[l];
                            for (int l = j + 1; l < value.Length; l++, k++) tempEqus[k] = value[l];
                            value = tempEqus;
                            break;
                        }
                    }
                }
            }
            return value;
        }
    }
}
