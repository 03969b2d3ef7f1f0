/*
 * Evaluates expressions given as arrays of EquImage tokens in postfix order, using the finish
 * array as a value stack. Operands are pushed. Each operator or function token is applied by
 * DecisionPostfix to the top entries, and the caller then lowers the stack height by rev - 1 so
 * the result sits on top. Evaluate runs one such pass and returns the bottom stack entry;
 * EquDecision, EquDecisionTN and EquDecisionEI wrap it to return text, the TNumber itself or a
 * token array. GraphicsDecision reuses the same stack to sample a formula in x over a range read
 * from trailing parameter tokens, encoding each sample as pixel row numbers in a string. The token
 * copy, the stack, its height and the loop index live in instance fields, so every call on one Equ
 * replaces the state of the previous call.
 */
using System;
using System.Windows.Forms;

using ioman;

namespace BelreRex
{
    /// <summary>
    /// Holds no configuration of its own: every public method rebuilds the fields below from the
    /// token array it is given. One instance can therefore serve one evaluation after another, but
    /// two evaluations must not run on the same instance at once, because they would overwrite each
    /// other's token copy, stack and height.
    /// </summary>
    public class Equ
    {
        /// <summary>
        /// Working copy of the tokens passed to Evaluate or GraphicsDecision. Operand tokens are
        /// rewritten in place (constant names replaced by number text), and the copy keeps those
        /// rewrites away from the caller's EquImage objects. The sampling loop of GraphicsDecision
        /// depends on the rewrites made by its first pass still being here.
        /// </summary>
        private EquImage[] image;
        /// <summary>
        /// Value stack for postfix evaluation, sized to the token count. That size is always
        /// enough: each pushed entry comes from a distinct earlier token, so while token i is being
        /// processed the height is at most i. This leaves slot finishNum free, and the matrix and
        /// system builders in DecisionPostfix use it as scratch space.
        /// </summary>
        private TNumber[] finish;

        /// <summary>
        /// Current stack height; the top value is finish[finishNum - 1]. DecisionPostfix reads this
        /// height to find its arguments but never changes it, so each caller must lower it by rev -
        /// 1 after every operator or function token.
        /// </summary>
        private int finishNum;
        /// <summary>
        /// Token index for the main loops of Evaluate and GraphicsDecision. It is a field rather
        /// than a local, so its value persists on the instance after a pass. The inner loops in
        /// GraphicsDecision that declare their own local i hide this field only inside those loops.
        /// </summary>
        private int i;

        /// <summary>
        /// Nothing to set up. The fields stay null until Evaluate or GraphicsDecision is called, so
        /// DecisionPostfix can only work after one of those methods has allocated image and finish.
        /// </summary>
        public Equ()
        {

        }

        //Метод может вычислить значение выражения в обратной польской записи.
        private void DecisionPostfix(EquImage value)
        {
            //Если встречается оператор, то в зависимости от него, числа складываются, вычитаются, умножаются,
            //делятся или возводятся в степень. Если функция, то вычисляется значение этой функции от нужного числа.
            if (value.type == EquType.Operator)
                if (value.equ == "+")
                    finish[finishNum - 2] = finish[finishNum - 2] + finish[finishNum - 1];
                else
                    if (value.equ == "-")
                        finish[finishNum - 2] = finish[finishNum - 2] - finish[finishNum - 1];
                    else
                        if (value.equ == "*")
                            finish[finishNum - 2] = finish[finishNum - 2] * finish[finishNum - 1];
                        else
                            if (value.equ == "/")
                                finish[finishNum - 2] = finish[finishNum - 2] / finish[finishNum - 1];
                            else
                                if (value.equ == "±")
                                {
                                    // "±" pairs the left operand with both signs of the right one.
                                    // The right operand becomes a system: used directly when its
                                    // type is already TSystem, otherwise passed through the
                                    // TSystem constructor. The TSystem(0) value created here is
                                    // only a placeholder, because one of the two branches below
                                    // always replaces it.
                                    TSystem newMatrixPlus = new TSystem(0);
                                    // Number of matrices taken from the right operand. A value
                                    // that is not a system counts as one matrix, and the wrapping
                                    // constructor in the else branch is used for it.
                                    int leftMatrixCount = 1;

                                    // Only an entry typed as TSystem is cast directly; every other
                                    // kind of value goes through the TSystem constructor instead
                                    // of a cast.
                                    if (finish[finishNum - 1].type == EquVar.TSystem)
                                    {
                                        // The existing system is reused, and all of its matrices
                                        // become the positive half of the new system built below.
                                        newMatrixPlus = (TSystem)finish[finishNum - 1];
                                        // With k matrices on the right, the new array gets 2k
                                        // slots: k originals followed by k negations.
                                        leftMatrixCount = newMatrixPlus.matrix.Length;
                                    }
                                    else
                                        newMatrixPlus = new TSystem(finish[finishNum - 1]);

                                    // The first half holds the right operand's matrices in their
                                    // original order; the second half holds each one negated,
                                    // computed as 0 - m. For a plain right operand 3, the system
                                    // built is {3, -3}, which is then added to the left operand.
                                    TMatrix[] tempMatrixPlus = new TMatrix[leftMatrixCount * 2];
                                    // Each source matrix is converted through TNumber to TMatrix,
                                    // so that scalars wrapped by the TSystem constructor fit the
                                    // TMatrix array.
                                    for (int j = 0; j < leftMatrixCount; j++)
                                        tempMatrixPlus[j] = (TMatrix)(TNumber)newMatrixPlus.matrix[j];

                                    // j walks the second half while k restarts at 0 in the source,
                                    // so entry leftMatrixCount + k holds the negation of matrix k.
                                    // For example, with two source matrices A and B the array
                                    // becomes {A, B, -A, -B}.
                                    for (int j = leftMatrixCount, k = 0; j < leftMatrixCount * 2; j++, k++)
                                        tempMatrixPlus[j] = (TMatrix)((TNumber)0d - (TNumber)newMatrixPlus.matrix[k]);

                                    // The sum replaces the left operand in slot finishNum - 2. The
                                    // caller then lowers the height by rev - 1, which drops the
                                    // right operand and leaves this sum on top.
                                    finish[finishNum - 2] += (TNumber)new TSystem(tempMatrixPlus);

                                }
                                else
                                    if (value.equ == "%")
                                    {
                                        // "%" mirrors "±" with the halves swapped: negated copies
                                        // come first and originals second, so a right operand 3
                                        // gives the system {-3, 3} instead of {3, -3}. The order
                                        // matters to anything that reads matrices by position,
                                        // such as GraphicsDecision, which emits one row value per
                                        // matrix in that order.
                                        TSystem newMatrixMinus = new TSystem(0);
                                        // As in the "±" branch, a single non-system value counts
                                        // as one matrix.
                                        int leftMatrixCount = 1;

                                        // A value that is already a system is used as is; any
                                        // other value is wrapped by the TSystem constructor below.
                                        if (finish[finishNum - 1].type == EquVar.TSystem)
                                        {
                                            // The existing system's matrices supply both halves of
                                            // the new array.
                                            newMatrixMinus = (TSystem)finish[finishNum - 1];
                                            // k matrices give 2k entries in the array built next.
                                            leftMatrixCount = newMatrixMinus.matrix.Length;
                                        }
                                        else
                                            newMatrixMinus = new TSystem(finish[finishNum - 1]);

                                        // Twice the source count: negated half first, original
                                        // half second.
                                        TMatrix[] tempMatrixMinus = new TMatrix[leftMatrixCount * 2];

                                        // The first half holds 0 - m for each source matrix, in
                                        // source order.
                                        for (int j = 0; j < leftMatrixCount; j++)
                                            tempMatrixMinus[j] = (TMatrix)((TNumber)0d - (TNumber)newMatrixMinus.matrix[j]);

                                        // j fills the second half while k walks the source from 0,
                                        // copying the originals unchanged. With sources A and B
                                        // the array becomes {-A, -B, A, B}.
                                        for (int j = leftMatrixCount, k = 0; j < leftMatrixCount * 2; j++, k++)
                                            tempMatrixMinus[j] = (TMatrix)(TNumber)newMatrixMinus.matrix[k];

                                        // As with "±", the left operand slot receives the sum and
                                        // the caller drops the right operand afterwards.
                                        finish[finishNum - 2] += (TNumber)new TSystem(tempMatrixMinus);

                                    }
                                    else
                                        if (value.equ == "≡")
                                            finish[finishNum - 2] = (finish[finishNum - 2] == finish[finishNum - 1] ? 1 : 0);
                                        else
                                            if (value.equ == "≠")
                                                finish[finishNum - 2] = (finish[finishNum - 2] != finish[finishNum - 1] ? 1 : 0);
                                            else
                                                if (value.equ == ">")
                                                    finish[finishNum - 2] = (finish[finishNum - 2] > finish[finishNum - 1] ? 1 : 0);
                                                else
                                                    if (value.equ == "<")
                                                        finish[finishNum - 2] = (finish[finishNum - 2] < finish[finishNum - 1] ? 1 : 0);
                                                    else
                                                        if (value.equ == "≥")
                                                            finish[finishNum - 2] = ((finish[finishNum - 2] < finish[finishNum - 1])) ? 0 : 1;
                                                        else
                                                            if (value.equ == "≤")
                                                                finish[finishNum - 2] = ((finish[finishNum - 2] > finish[finishNum - 1])) ? 0 : 1;
                                                            else
                                                                if (value.equ == "&")
                                                                    finish[finishNum - 2] = (((finish[finishNum - 2] != 0) && (finish[finishNum - 1] != 0)) ? 1 : 0);
                                                                else
                                                                    if (value.equ == "|")
                                                                        finish[finishNum - 2] = (((finish[finishNum - 2] != 0) || (finish[finishNum - 1] != 0)) ? 1 : 0);
                                                                    else
                                                                        if (value.equ == "¤")
                                                                            finish[finishNum - 2] = (((finish[finishNum - 2] == 0) && (finish[finishNum - 1] != 0)) ||
                                                                                                    ((finish[finishNum - 2] != 0) && (finish[finishNum - 1] == 0))
                                                                                                   ? 1 : 0);
                                                                        else
                                                                            if (value.equ == "~")
                                                                                finish[finishNum - 1] = (finish[finishNum - 1] == 0 ? 1 : 0);
                                                                            else
                                                                                if (value.equ == "†")
                                                                                    finish[finishNum - 2] = finish[finishNum - 2].VMultiplication(finish[finishNum - 1]);
                                                                                else
                                                                                    if (value.equ == "^")
                                                                                        finish[finishNum - 2] = finish[finishNum - 2].Power(finish[finishNum - 1]);
                                                                                    else
                                                                                        if (value.equ == "!")
                                                                                            finish[finishNum - 1] = finish[finishNum - 1].Factorial();
                                                                                        else
                                                                                            if (value.equ == "$")
                                                                                                throw new Exception(LangSelection.LanguageCanvas[1]);
                                                                                            else
                                                                                                throw new Exception(value.equ + LangSelection.LanguageCanvas[2]);
                        else
                            if (value.type == EquType.Function)
                                if (value.equ == LangSelection.Functions[3] && value.rev == 1/*ln*/)
                                    finish[finishNum - 1] = finish[finishNum - 1].Ln();
                                else
                                    if (value.equ == LangSelection.Functions[4] && value.rev == 1/*sh*/)
                                        finish[finishNum - 1] = finish[finishNum - 1].SinH();
                                    else
                                        if (value.equ == LangSelection.Functions[5] && value.rev == 1/*ch*/)
                                            finish[finishNum - 1] = finish[finishNum - 1].CosH();
                                        else
                                            if (value.equ == LangSelection.Functions[6] && value.rev == 1/*th*/)
                                                finish[finishNum - 1] = finish[finishNum - 1].TanH();
                                            else
                                                if (value.equ == LangSelection.Functions[7] && value.rev == 1/*cth*/)
                                                    finish[finishNum - 1] = finish[finishNum - 1].CotH();
                                                else
                                                    if (value.equ == LangSelection.Functions[8] && value.rev == 1/*sech*/)
                                                        finish[finishNum - 1] = 1f / finish[finishNum - 1].CosH();
                                                    else
                                                        if (value.equ == LangSelection.Functions[9] && value.rev == 1/*csch*/)
                                                            finish[finishNum - 1] = 1f / finish[finishNum - 1].SinH();
                                                        else
                                                            if (value.equ == LangSelection.Functions[10] && value.rev == 1/*ash*/)
                                                                finish[finishNum - 1] = finish[finishNum - 1].ASinH();
                                                            else
                                                                if (value.equ == LangSelection.Functions[11] && value.rev == 1/*ach*/)
                                                                    finish[finishNum - 1] = finish[finishNum - 1].ACosH();
                                                                else
                                                                    if (value.equ == LangSelection.Functions[12] && value.rev == 1/*ath*/)
                                                                        finish[finishNum - 1] = finish[finishNum - 1].ATanH();
                                                                    else
                                                                        if (value.equ == LangSelection.Functions[13] && value.rev == 1/*acth*/)
                                                                            finish[finishNum - 1] = finish[finishNum - 1].ACotH();
                                                                        else

                                                                            if (value.equ == LangSelection.Functions[15] && value.rev == 1/*asin*/)
                                                                                finish[finishNum - 1] = finish[finishNum - 1].ASin();
                                                                            else
                                                                                if (value.equ == LangSelection.Functions[16] && value.rev == 1/*acos*/)
                                                                                    finish[finishNum - 1] = finish[finishNum - 1].ACos();
                                                                                else
                                                                                    if (value.equ == LangSelection.Functions[17] && value.rev == 1/*atan*/)
                                                                                        finish[finishNum - 1] = finish[finishNum - 1].ATan();
                                                                                    else
                                                                                        if (value.equ == LangSelection.Functions[18] && value.rev == 1/*acot*/)
                                                                                            finish[finishNum - 1] = finish[finishNum - 1].ACot();
                                                                                        else
                                                                                            if (value.equ == LangSelection.Functions[19] && value.rev == 1/*sin*/)
                                                                                                finish[finishNum - 1] = finish[finishNum - 1].Sin();
                                                                                            else
                                                                                                if (value.equ == LangSelection.Functions[20] && value.rev == 1/*cos*/)
                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Cos();
                                                                                                else
                                                                                                    if (value.equ == LangSelection.Functions[21] && value.rev == 1/*tan*/)
                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].Tan();
                                                                                                    else
                                                                                                        if (value.equ == LangSelection.Functions[22] && value.rev == 1/*ctg*/)
                                                                                                            finish[finishNum - 1] = finish[finishNum - 1].Cot();
                                                                                                        else
                                                                                                            if (value.equ == LangSelection.Functions[23] && value.rev == 1/*sec*/)
                                                                                                                finish[finishNum - 1] = 1f / finish[finishNum - 1].Cos();
                                                                                                            else
                                                                                                                if (value.equ == LangSelection.Functions[24] && value.rev == 1/*cosec*/)
                                                                                                                    finish[finishNum - 1] = 1f / finish[finishNum - 1].Sin();
                                                                                                                else
                                                                                                                    if (value.equ == LangSelection.Functions[25] && value.rev == 1/*log*/)
                                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].Log(10);
                                                                                                                    else
                                                                                                                        if (value.equ == LangSelection.Functions[26] && value.rev == 2/*log*/)
                                                                                                                            finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
                                                                                                                        else
                                                                                                                            if (value.equ == LangSelection.Functions[27] && value.rev == 2/*%*/)
                                                                                                                                finish[finishNum - 2] = (finish[finishNum - 2] * finish[finishNum - 1]) / 100;
                                                                                                                            else
                                                                                                                                if (value.equ == LangSelection.Functions[28] && value.rev == 1/*√*/)
                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Power(new TDrob(1, 2));
                                                                                                                                else
                                                                                                                                    if (value.equ == LangSelection.Functions[29] && value.rev == 2)
                                                                                                                                        finish[finishNum - 2] = finish[finishNum - 2].Power(1 / finish[finishNum - 1]);
                                                                                                                                    else

                                                                                                                                        if (value.equ == LangSelection.Functions[30] && value.rev == 1/*tr*/)
                                                                                                                                            finish[finishNum - 1] = finish[finishNum - 1].Trace();
                                                                                                                                        else
                                                                                                                                            if (value.equ == LangSelection.Functions[31] && value.rev == 1/*abs*/)
                                                                                                                                                finish[finishNum - 1] = finish[finishNum - 1].Abs();
                                                                                                                                            else
                                                                                                                                                if (value.equ == LangSelection.Functions[14] && value.rev == 1/*sign*/)
                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Sign();
                                                                                                                                                else
                                                                                                                                                    if (value.equ == LangSelection.Functions[32] && value.rev == 1/*det*/)
                                                                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].Determinant();
                                                                                                                                                    else
                                                                                                                                                        if (value.equ == LangSelection.Functions[33] && value.rev == 1/*rang*/)
                                                                                                                                                            finish[finishNum - 1] = finish[finishNum - 1].Rank();
                                                                                                                                                        else
                                                                                                                                                            if (value.equ == LangSelection.Functions[34] && value.rev == 1/*inv*/)
                                                                                                                                                                finish[finishNum - 1] = 1f / finish[finishNum - 1];
                                                                                                                                                            else
                                                                                                                                                                if (value.equ == LangSelection.Functions[35] && value.rev == 1/*tp*/)
                                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Transpose();
                                                                                                                                                                else
                                                                                                                                                                    if (value.equ == LangSelection.Functions[36] && value.rev == 1/*arg*/)
                                                                                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].Arg();
                                                                                                                                                                    else
                                                                                                                                                                        if (value.equ == LangSelection.Functions[37] && value.rev == 3)
                                                                                                                                                                            finish[finishNum - 3] = finish[finishNum - 3].VMinor(Convert.ToInt16(finish[finishNum - 2].ToDouble()), Convert.ToInt16(finish[finishNum - 1].ToDouble()));
                                                                                                                                                                        else
                                                                                                                                                                            if (value.equ == LangSelection.Functions[38] && value.rev == 3)
                                                                                                                                                                                finish[finishNum - 3] = finish[finishNum - 3].Minor(Convert.ToInt16(finish[finishNum - 2].ToDouble()), Convert.ToInt16(finish[finishNum - 1].ToDouble()));
                                                                                                                                                                            else
                                                                                                                                                                                if (value.equ == LangSelection.Functions[39] && value.rev == 3/*alg*/)
                                                                                                                                                                                    finish[finishNum - 3] = finish[finishNum - 3].Alg(Convert.ToInt16(finish[finishNum - 2].ToDouble()), Convert.ToInt16(finish[finishNum - 1].ToDouble()));
                                                                                                                                                                                else
                                                                                                                                                                                    if (value.equ == LangSelection.Functions[46] && value.rev == 2)
                                                                                                                                                                                        finish[finishNum - 2] = finish[finishNum - 2].Row(Convert.ToInt16(finish[finishNum - 1].ToDouble()));
                                                                                                                                                                                    else
                                                                                                                                                                                        if (value.equ == LangSelection.Functions[47] && value.rev == 2)
                                                                                                                                                                                            finish[finishNum - 2] = finish[finishNum - 2].Col(Convert.ToInt16(finish[finishNum - 1].ToDouble()));
                                                                                                                                                                                        else
                                                                                                                                                                                            if (value.equ == LangSelection.Functions[48] && value.rev == 3)
                                                                                                                                                                                                finish[finishNum - 3] = finish[finishNum - 3].El(Convert.ToInt16(finish[finishNum - 2].ToDouble()), Convert.ToInt16(finish[finishNum - 1].ToDouble()));
                                                                                                                                                                                            else
                                                                                                                                                                                                if (value.equ == LangSelection.Functions[49] && value.rev == 1)
                                                                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Rows();
                                                                                                                                                                                                else
                                                                                                                                                                                                    if (value.equ == LangSelection.Functions[50] && value.rev == 1)
                                                                                                                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].Cols();
                                                                                                                                                                                                    else
                                                                                                                                                                                                        if (value.equ == LangSelection.Functions[55] && value.rev == 1/*re*/)
                                                                                                                                                                                                            finish[finishNum - 1] = finish[finishNum - 1].Re();
                                                                                                                                                                                                        else
                                                                                                                                                                                                            if (value.equ == LangSelection.Functions[56] && value.rev == 1/*im*/)
                                                                                                                                                                                                                finish[finishNum - 1] = finish[finishNum - 1].Im();
                                                                                                                                                                                                            else
                                                                                                                                                                                                                if (value.equ == LangSelection.Functions[66] && value.rev == 1/*eye*/)
                                                                                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Identity();
                                                                                                                                                                                                                else
                                                                                                                                                                                                                    if (value.equ == LangSelection.Functions[75] && value.rev == 2/*full*/)
                                                                                                                                                                                                                        finish[finishNum - 2] = finish[finishNum - 2].Matrix(finish[finishNum - 1]);
                                                                                                                                                                                                                    else
                                                                                                                                                                                                                        if (value.equ == LangSelection.Functions[67] && value.rev == 1/*len*/)
                                                                                                                                                                                                                            finish[finishNum - 1] = finish[finishNum - 1].Length();
                                                                                                                                                                                                                        else
                                                                                                                                                                                                                            if (value.equ == LangSelection.Functions[63] && value.rev == 1/*int*/)
                                                                                                                                                                                                                                finish[finishNum - 1] = finish[finishNum - 1].Trunc();
                                                                                                                                                                                                                            else
                                                                                                                                                                                                                                if (value.equ == LangSelection.Functions[69] && value.rev == 1/*rand*/)
                                                                                                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Random();
                                                                                                                                                                                                                                else
                                                                                                                                                                                                                                    if (value.equ == LangSelection.Functions[51] && value.rev == 1)
                                                                                                                                                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].xy2pol();
                                                                                                                                                                                                                                    else
                                                                                                                                                                                                                                        if (value.equ == LangSelection.Functions[51] && value.rev == 2)
                                                                                                                                                                                                                                            finish[finishNum - 2] = finish[finishNum - 2].xy2pol(finish[finishNum - 1]);
                                                                                                                                                                                                                                        else
                                                                                                                                                                                                                                            if (value.equ == LangSelection.Functions[52] && value.rev == 2)
                                                                                                                                                                                                                                                finish[finishNum - 2] = finish[finishNum - 2].pol2xy(finish[finishNum - 1]);
                                                                                                                                                                                                                                            else
                                                                                                                                                                                                                                                if (value.equ == LangSelection.Functions[57] && value.rev == 1)
                                                                                                                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Polyroots();
                                                                                                                                                                                                                                                else
                                                                                                                                                                                                                                                    if (value.equ == LangSelection.Functions[58] && value.rev == 1/*exp*/)
                                                                                                                                                                                                                                                        finish[finishNum - 1] = new TNumber(Math.E).Power(finish[finishNum - 1]);
                                                                                                                                                                                                                                                    else
                                                                                                                                                                                                                                                        if (value.equ == LangSelection.Functions[65] && value.rev == 2)
                                                                                                                                                                                                                                                            finish[finishNum - 2] = finish[finishNum - 2].Mod(finish[finishNum - 1]);
                                                                                                                                                                                                                                                        else
                                                                                                                                                                                                                                                            if (value.equ == LangSelection.Functions[64] && value.rev == 2)
                                                                                                                                                                                                                                                                finish[finishNum - 2] = finish[finishNum - 2].Round(finish[finishNum - 1]);
                                                                                                                                                                                                                                                            else
                                                                                                                                                                                                                                                                if (value.equ == LangSelection.Functions[59] && value.rev == 1/*max*/)
                                                                                                                                                                                                                                                                    finish[finishNum - 1] = finish[finishNum - 1].Max();
                                                                                                                                                                                                                                                                else
                                                                                                                                                                                                                                                                    if (value.equ == LangSelection.Functions[60] && value.rev == 1/*min*/)
                                                                                                                                                                                                                                                                        finish[finishNum - 1] = finish[finishNum - 1].Min();
                                                                                                                                                                                                                                                                    else
                                                                                                                                                                                                                                                                        if (value.equ == LangSelection.Functions[40] && value.rev >= 3 && value.rev == Convert.ToInt16(finish[finishNum - 2].ToDouble() * finish[finishNum - 1].ToDouble()) + 2)
                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                            // Matrix builder. The stack holds rows*cols element
                                                                                                                                                                                                                                                                            // values followed by rows and cols, and this branch
                                                                                                                                                                                                                                                                            // is only entered when rev equals rows*cols + 2 (rev
                                                                                                                                                                                                                                                                            // >= 3 means at least one element). When rows*cols
                                                                                                                                                                                                                                                                            // is 1, nothing is built: the lone element stays in
                                                                                                                                                                                                                                                                            // the bottom slot of the group, and once the caller
                                                                                                                                                                                                                                                                            // removes rev - 1 = 2 entries that element itself is
                                                                                                                                                                                                                                                                            // the result.
                                                                                                                                                                                                                                                                            if (finish[finishNum - 1].ToDouble() * finish[finishNum - 2].ToDouble() != 1)
                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                // Rows come from the entry just below the top.
                                                                                                                                                                                                                                                                                // Convert.ToInt16 rounds the double to the nearest
                                                                                                                                                                                                                                                                                // integer (halves go to the even neighbour) and
                                                                                                                                                                                                                                                                                // throws OverflowException outside the Int16 range.
                                                                                                                                                                                                                                                                                int rows = Convert.ToInt16(finish[finishNum - 2].ToDouble());
                                                                                                                                                                                                                                                                                // Columns come from the top entry and are converted
                                                                                                                                                                                                                                                                                // with the same rounding rules.
                                                                                                                                                                                                                                                                                int cols = Convert.ToInt16(finish[finishNum - 1].ToDouble());
                                                                                                                                                                                                                                                                                // Starts as an empty rows-by-cols grid of TComplex
                                                                                                                                                                                                                                                                                // cells; every cell is assigned in the loops below.
                                                                                                                                                                                                                                                                                TMatrix newMatrix = new TMatrix(new TComplex[rows, cols]);
                                                                                                                                                                                                                                                                                // Columns are the outer loop and rows the inner one.
                                                                                                                                                                                                                                                                                // The fill order has no effect on the result,
                                                                                                                                                                                                                                                                                // because each cell's source index is computed
                                                                                                                                                                                                                                                                                // directly from k and j.
                                                                                                                                                                                                                                                                                for (int j = 0; j < cols; j++)
                                                                                                                                                                                                                                                                                    for (int k = 0; k < rows; k++)
                                                                                                                                                                                                                                                                                    {
                                                                                                                                                                                                                                                                                        // Elements are read in row-major order, starting at
                                                                                                                                                                                                                                                                                        // the group's bottom slot finishNum - (rows*cols +
                                                                                                                                                                                                                                                                                        // 2). For example, a 2x2 matrix arrives as stack [a,
                                                                                                                                                                                                                                                                                        // b, c, d, 2, 2] with finishNum 6, so the base is 0
                                                                                                                                                                                                                                                                                        // and cell (1, 0) reads index 1*2 + 0 + 6 - 6 = 2,
                                                                                                                                                                                                                                                                                        // which is c.
                                                                                                                                                                                                                                                                                        int index = k * cols + j + finishNum - (rows * cols + 2);
                                                                                                                                                                                                                                                                                        // Each element is converted to TComplex, so every
                                                                                                                                                                                                                                                                                        // value in the group has to support that conversion.
                                                                                                                                                                                                                                                                                        newMatrix.unit[k, j] = (TComplex)finish[index];
                                                                                                                                                                                                                                                                                    }

                                                                                                                                                                                                                                                                                // The finished matrix is first stored in the free
                                                                                                                                                                                                                                                                                // scratch slot just above the top, which the field
                                                                                                                                                                                                                                                                                // invariant guarantees exists.
                                                                                                                                                                                                                                                                                finish[finishNum] = new TNumber(newMatrix);
                                                                                                                                                                                                                                                                                // Moving the matrix to the group's bottom slot puts
                                                                                                                                                                                                                                                                                // it where the caller's reduction expects it.
                                                                                                                                                                                                                                                                                // Lowering the height by rows*cols + 1 then leaves
                                                                                                                                                                                                                                                                                // it on top; in the 2x2 example finishNum drops from
                                                                                                                                                                                                                                                                                // 6 to 1 and the matrix is finish[0].
                                                                                                                                                                                                                                                                                finish[finishNum - (rows * cols + 2)] = finish[finishNum];
                                                                                                                                                                                                                                                                            }

                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                        else
                                                                                                                                                                                                                                                                            if (value.equ == LangSelection.Functions[41] && value.rev >= 3 && value.rev == Convert.ToInt16(finish[finishNum - 2].ToDouble()) + 2)
                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                // System builder. The stack holds matrixCount values
                                                                                                                                                                                                                                                                                // followed by matrixCount and one more entry, and
                                                                                                                                                                                                                                                                                // rev must equal matrixCount + 2. As in the matrix
                                                                                                                                                                                                                                                                                // builder, if the product of the top two entries is
                                                                                                                                                                                                                                                                                // 1, nothing is built and the bottom value of the
                                                                                                                                                                                                                                                                                // group is left as the result.
                                                                                                                                                                                                                                                                                if (finish[finishNum - 1].ToDouble() * finish[finishNum - 2].ToDouble() != 1)
                                                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                                                    // The count comes from the entry below the top; the
                                                                                                                                                                                                                                                                                    // top entry is used only in the product test above.
                                                                                                                                                                                                                                                                                    int matrixCount = Convert.ToInt16(finish[finishNum - 2].ToDouble());
                                                                                                                                                                                                                                                                                    // allMatrix counts the matrices after nested systems
                                                                                                                                                                                                                                                                                    // are flattened, and sizes the new system.
                                                                                                                                                                                                                                                                                    int allMatrix = 0;
                                                                                                                                                                                                                                                                                    // currentMatrix is the write position during the
                                                                                                                                                                                                                                                                                    // fill pass and ends equal to allMatrix.
                                                                                                                                                                                                                                                                                    int currentMatrix = 0;

                                                                                                                                                                                                                                                                                    // The sizing pass: a value that is already a system
                                                                                                                                                                                                                                                                                    // adds all of its matrices, and any other value adds
                                                                                                                                                                                                                                                                                    // one. Items [system of 2 matrices, M] give
                                                                                                                                                                                                                                                                                    // allMatrix 3.
                                                                                                                                                                                                                                                                                    for (int j = 0; j < matrixCount; j++)
                                                                                                                                                                                                                                                                                        if (finish[j + finishNum - (matrixCount + 2)].type == EquVar.TSystem)
                                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                                            // The item's inner matrices are counted
                                                                                                                                                                                                                                                                                            // individually, so nesting does not survive into the
                                                                                                                                                                                                                                                                                            // result.
                                                                                                                                                                                                                                                                                            TSystem currentSystem = (TSystem)finish[j + finishNum - (matrixCount + 2)];
                                                                                                                                                                                                                                                                                            // Adds one for each inner matrix, which is the same
                                                                                                                                                                                                                                                                                            // as adding matrix.Length.
                                                                                                                                                                                                                                                                                            for (int k = 0; k < currentSystem.matrix.Length; k++)
                                                                                                                                                                                                                                                                                                allMatrix++;
                                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                                        else
                                                                                                                                                                                                                                                                                            allMatrix++;

                                                                                                                                                                                                                                                                                    // Sized exactly to allMatrix, so the second pass
                                                                                                                                                                                                                                                                                    // fills every slot.
                                                                                                                                                                                                                                                                                    TSystem newMatrix = new TSystem(new TMatrix[allMatrix]);

                                                                                                                                                                                                                                                                                    // The fill pass walks the same items in the same
                                                                                                                                                                                                                                                                                    // order as the sizing pass, splicing each nested
                                                                                                                                                                                                                                                                                    // system's matrices in place. Items [system {A, B},
                                                                                                                                                                                                                                                                                    // M] become {A, B, M}.
                                                                                                                                                                                                                                                                                    for (int j = 0; j < matrixCount; j++)
                                                                                                                                                                                                                                                                                        if (finish[j + finishNum - (matrixCount + 2)].type == EquVar.TSystem)
                                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                                            // Each inner matrix is copied in turn into the next
                                                                                                                                                                                                                                                                                            // free position.
                                                                                                                                                                                                                                                                                            TSystem currentSystem = (TSystem)finish[j + finishNum - (matrixCount + 2)];
                                                                                                                                                                                                                                                                                            for (int k = 0; k < currentSystem.matrix.Length; k++)
                                                                                                                                                                                                                                                                                                newMatrix.matrix[currentMatrix++] = currentSystem.matrix[k];
                                                                                                                                                                                                                                                                                        }
                                                                                                                                                                                                                                                                                        else
                                                                                                                                                                                                                                                                                            newMatrix.matrix[currentMatrix++] = (TMatrix)finish[j + finishNum - (matrixCount + 2)];

                                                                                                                                                                                                                                                                                    // Uses the same placement as the matrix builder:
                                                                                                                                                                                                                                                                                    // scratch slot first, then the group's bottom slot.
                                                                                                                                                                                                                                                                                    finish[finishNum] = new TNumber(newMatrix);
                                                                                                                                                                                                                                                                                    // After the caller lowers the height by matrixCount
                                                                                                                                                                                                                                                                                    // + 1, the flattened system is on top.
                                                                                                                                                                                                                                                                                    finish[finishNum - (matrixCount + 2)] = finish[finishNum];
                                                                                                                                                                                                                                                                                }

                                                                                                                                                                                                                                                                            }
                                                                                                                                                                                                                                                                            else
                                                                                                                                                                                                                                                                            {
                                                                                                                                                                                                                                                                                // Reached by any function token whose name and rev
                                                                                                                                                                                                                                                                                // match none of the branches above. Because rev
                                                                                                                                                                                                                                                                                // takes part in selecting the branch, a known
                                                                                                                                                                                                                                                                                // function given the wrong number of arguments also
                                                                                                                                                                                                                                                                                // ends here.
                                                                                                                                                                                                                                                                                string args = "#";
                                                                                                                                                                                                                                                                                // Builds one "#" per argument, separated by ";": rev
                                                                                                                                                                                                                                                                                // 3 gives "#;#;#", while rev 1 or less gives a
                                                                                                                                                                                                                                                                                // single "#".
                                                                                                                                                                                                                                                                                for (int j = 1; j < value.rev; j++)
                                                                                                                                                                                                                                                                                    args += ";#";

                                                                                                                                                                                                                                                                                // The message is the function name, the placeholder
                                                                                                                                                                                                                                                                                // list in parentheses, then LanguageCanvas[42].
                                                                                                                                                                                                                                                                                // GraphicsDecision looks for that text to decide
                                                                                                                                                                                                                                                                                // which failures it passes on rather than ignoring.
                                                                                                                                                                                                                                                                                throw new Exception(value.equ + "(" + args + ")" +
                                                                                                                                                                                                                                                                                    LangSelection.LanguageCanvas[42]);
                                                                                                                                                                                                                                                                            }
        }

        //метод вычисляет значение выражения и выводит его в виде результата
        public TNumber Evaluate(EquImage[] value)
        {
            // Each token is cloned, so the equ rewrites below stay inside this call. Unlike
            // GraphicsDecision, a null entry is not tolerated here, because the copy constructor
            // reads the fields of its argument.
            image = new EquImage[value.Length];
            // The clone shares the same num object as the caller's token, but reassigning equ on
            // the clone leaves the caller's token untouched.
            for (int j = 0; j < value.Length; j++) image[j] = new EquImage(value[j]);
            // A fresh stack as long as the token list, following the capacity rule described on
            // the field.
            finish = new TNumber[image.Length];
            // The new array discards any entries from an earlier call, so the height restarts at
            // zero.
            finishNum = 0;

            // Each token either pushes exactly one value (operands) or reduces the stack
            // (operators and functions).
            for (i = 0; i < image.Length; i++)
                //если данный объект класса EquImage является операндом, то помещаем его значение в стек.
                if (image[i].type == EquType.Operand)
                    //если это обычный операнд, то мы должны проверить, не является ли он константой, а потом
                    //помещаем его в стек
                    if (image[i].equ == null)
                        finish[finishNum++] = image[i].num;
                    else
                        if (image[i].equ == "∞")
                            finish[finishNum++] = new TNumber(InfType.inf);
                        else
                        {
                            if (image[i].equ == "@") image[i].equ = "0";
                            // This else binds to the "e" test, so "π" is only checked when the
                            // text was not "e". "@", once rewritten to "0", fails both tests.
                            if (image[i].equ == "e") image[i].equ = Math.E.ToString();
                            else
                                if (image[i].equ == "π") image[i].equ = Math.PI.ToString();

                            // Any text still not accepted by IsNumber.IsNumeral is rejected before
                            // conversion is attempted.
                            if (!IsNumber.IsNumeral(image[i].equ))
                            {
                                // A token "#" gets the LanguageCanvas[0] message; any other
                                // unknown text is reported as that text followed by
                                // LanguageCanvas[2].
                                if (image[i].equ == "#") throw new Exception(LangSelection.LanguageCanvas[0]); else
                                    throw new Exception(image[i].equ + LangSelection.LanguageCanvas[2]);

                            }

                            // Text ending in "i" becomes a TComplex with real part 0: "i" alone
                            // gives imaginary part 1, while "2.5i" loses its trailing i and 2.5
                            // becomes the imaginary part. Any other text is parsed as a real
                            // double. In both cases the value is wrapped in a new TNumber.
                            finish[finishNum++] = new TNumber(image[i].equ.EndsWith("i") ? new TNumber(new TComplex(0, image[i].equ == "i" ? 1 : Convert.ToDouble(image[i].equ.TrimEnd('i'))))
                                                                                  : Convert.ToDouble(image[i].equ));

                        }
                //если мы встретили в нашем выражении функцию или оператор, то нам надо его посчитать исходя из количества чисел
                //которые у нас есть в стеке. Она высчитывает выражение исходя из верхних чисел, которые находятся в стеке,
                //после чего стек уменьшается на image[i].rev - 1 элементов.
                else
                {
                    // Operator tokens are matched by symbol alone. Function tokens are matched by
                    // both their LangSelection.Functions name and rev, so rev also picks between
                    // forms of one name (Functions[51] with rev 1 or 2). Comparison and logical
                    // operators produce 1 or 0, with any non-zero value counted as true. "¤" gives
                    // 1 when exactly one side is non-zero, and "≥" and "≤" are computed as the
                    // negations of "<" and ">".
                    DecisionPostfix(image[i]);
                    // Every branch writes its result into finish[finishNum - rev], the bottom of
                    // the consumed group. Lowering the height by rev - 1 therefore leaves exactly
                    // that result on top: rev 1 keeps the height, rev 2 drops one entry and rev 3
                    // drops two. The unary operators "~" and "!" write the top slot, so their
                    // tokens need rev 1.
                    finishNum -= image[i].rev - 1;
                }


            // For well-formed postfix input the height is 1 here, so the bottom entry is the only
            // one; any extra leftover values are ignored. An empty token array leaves finish with
            // length 0, and reading finish[0] throws IndexOutOfRangeException.
            return finish[0];
        }

        //метод вычисляет значение выражения и возвращает его в виде строки
        public string EquDecision(EquImage[] value)
        {
            // Returns the result's own text form; any exception from Evaluate reaches the caller
            // unchanged.
            return Evaluate(value).ToString();
        }

        //метод вычисляет и отсылает результат в виде объекта класса TNumber
        public TNumber EquDecisionTN(EquImage[] value)
        {
            // Returns exactly what Evaluate returns, as a TNumber.
            return Evaluate(value);
        }

        //метод просто переводит результат .ToEI.Вычисления проибсходят в методе Evaluate(value).ToEI()
        public EquImage[] EquDecisionEI(EquImage[] value)
        {
            // Returns the result converted back into tokens by TNumber.ToEI.
            return Evaluate(value).ToEI();
        }

        //Метод вычисляет значения функции от x на отрезке [start; finish] с шагом (finish - start) / m
        //и переводит каждое значение в номер строки пикселей от 0 до n для диапазона [min; max].
        //Значения для одного x разделяются символом '¦', значения для разных x - символом '_'.
        public string GraphicsDecision(EquImage[] value)
        {
            // Same cloning as in Evaluate, except that null entries stay null: both passes below
            // treat null as a marker in the token layout.
            image = new EquImage[value.Length];
            // A non-null token is copied, so constant rewrites in the first pass stay private to
            // this call and are still present for the sampling loop.
            for (int j = 0; j < value.Length; j++) image[j] = value[j] == null ? null : new EquImage(value[j]);
            // Stack capacity follows the same rule as in Evaluate.
            finish = new TNumber[image.Length];

            // Accumulates the encoded samples; each iteration of the sampling loop appends one
            // segment.
            String result = "";

            // The first pass starts from an empty stack.
            finishNum = 0;

            // First pass, over every token except the last, with x standing for 1. It rewrites
            // constant tokens in image for later use, raises errors for unknown names and
            // unmatched operators or functions early, and leaves the plotting parameters on the
            // stack. Neither pass ever evaluates the final token.
            for (i = 0; i < image.Length - 1; i++)
                try
                {
                    // Tokens that are null, that carry a preset num, or whose text has '_' or '¦'
                    // at index 1, 2 or 3 are not evaluated; their num, or null, is pushed as is.
                    // The sampling loop stops at the same null or separator test, so these tokens
                    // divide the formula from the parameters read after this pass.
                    if (image[i] == null || image[i].num != null || image[i].equ != null && image[i].equ.Length > 1 && (image[i].equ[1] == '_' || image[i].equ[1] == '¦') ||
                        image[i].equ.Length > 2 && (image[i].equ[2] == '_' || image[i].equ[2] == '¦') ||
                        image[i].equ.Length > 3 && (image[i].equ[3] == '_' || image[i].equ[3] == '¦'))
                    {
                        // Pushing even a null keeps the stack positions aligned with the fixed
                        // offsets used to read the parameters.
                        finish[finishNum++] = image[i] == null ? null : image[i].num;
                        // Skips operand parsing and operator dispatch for these tokens.
                        continue;
                    }

                    //если мы встретили обычный операнд и его можно использовать как число, то мы его помещаем в стек
                    if (image[i].type == EquType.Operand)
                    {

                        // These rewrites persist in image; the sampling loop relies on them,
                        // because it only handles "@" itself.
                        if (image[i].equ == "@") image[i].equ = "0";
                        // As in Evaluate, "π" is tested only when the text was not "e".
                        if (image[i].equ == "e") image[i].equ = Math.E.ToString();
                        else
                            if (image[i].equ == "π") image[i].equ = Math.PI.ToString();

                        // Besides numbers, the variable name "x" is accepted in this method.
                        if (!IsNumber.IsNumeral(image[i].equ) && image[i].equ != "x")
                        {
                            // Uses the same two messages as in Evaluate, so the rethrow filter
                            // below recognises LanguageCanvas[2].
                            if (image[i].equ == "#") throw new Exception(LangSelection.LanguageCanvas[0]); else
                                throw new Exception(image[i].equ + LangSelection.LanguageCanvas[2]);

                        }

                        // The same imaginary and real parsing as in Evaluate, with "x" evaluated
                        // as 1 during this pass.
                        finish[finishNum++] = new TNumber(image[i].equ.EndsWith("i") ? new TNumber(new TComplex(0, image[i].equ == "i" ? 1 : Convert.ToDouble(image[i].equ.TrimEnd('i')))) : image[i].equ == "x" ? 1 : Convert.ToDouble(image[i].equ));

                    }
                    else
                    {

                        // Evaluation failures during this pass are ignored unless their message
                        // contains LanguageCanvas[42], [1] or [2]. Those are the texts used for
                        // unmatched functions, the "$" operator, unknown operators and unknown
                        // names.
                        try
                        {
                            // After a successful call, the usual rev - 1 reduction is applied.
                            DecisionPostfix(image[i]);
                            // When DecisionPostfix throws, this reduction is skipped.
                            finishNum -= image[i].rev - 1;
                        }
                        catch (Exception e)
                        {
                            // The rethrow builds a new plain Exception that keeps only the
                            // message, not the original type or stack trace.
                            if (e.Message.IndexOf(LangSelection.LanguageCanvas[42]) > -1 ||
                                e.Message.IndexOf(LangSelection.LanguageCanvas[1]) > -1 ||
                                e.Message.IndexOf(LangSelection.LanguageCanvas[2]) > -1
                               ) throw new Exception(e.Message);
                        }
                    }

                }
                catch (Exception exc)
                {
                    // The outer catch rewraps every exception raised in this pass, including those
                    // from the operand checks, as a plain Exception with the same message.
                    throw new Exception(exc.Message);
                }

            // After the first pass, the parameters sit just below the top two entries: from
            // finishNum - 8 up to finishNum - 3 they are start, finish, min, max, m and n. The
            // entries at finishNum - 2 and finishNum - 1 are not read. n is the last pixel row,
            // and it is converted with the same Int16 rounding used elsewhere.
            int n = Convert.ToInt16(finish[finishNum - 3].ToDouble());
            // m is the number of x steps; the loop below produces m + 1 samples.
            int m = Convert.ToInt16(finish[finishNum - 4].ToDouble());

            // The x range begins at startG, which is also where tmpX starts.
            double startG = finish[finishNum - 8].ToDouble();
            // finishG is the end of the x range.
            double finishG = finish[finishNum - 7].ToDouble();
            // minG is the value drawn on row n, the bottom row.
            double minG = finish[finishNum - 6].ToDouble();
            // maxG is the value drawn on row 0, the top row.
            double maxG = finish[finishNum - 5].ToDouble();
            // tmpX is the current sample's x, advanced by hx after each sample.
            double tmpX = startG;

            // x step. For start -10, finish 10 and m 200, hx is 0.1, giving 201 samples. When m is
            // 0, the double division yields an infinity or NaN without throwing, and the loop
            // still runs once at startG.
            double hx = (finishG - startG) / m;
            // Value span of one pixel row. For min -10, max 10 and n 200, hy is 0.1.
            double hy = (maxG - minG) / n;

            // Starts with one entry, so a failure at the very first sample still yields one "NaN".
            // After that its length follows the most recent successful sample.
            string[] tmpResult = { "0" };
            // The bound is inclusive: the last sample is at startG + m*hx, which can differ
            // slightly from finishG because of accumulated rounding.
            for (int i1 = 0; i1 <= m; i1++)
            {
                // A failure at one sample is contained here and marks only that sample as NaN.
                try
                {
                    // The stack is reset for each sample; the same array is reused and its entries
                    // overwritten.
                    finishNum = 0;

                    // Re-evaluates the formula tokens with x set to tmpX.
                    for (i = 0; i < image.Length - 1; i++)
                    {
                        // The first null or separator token ends the formula, so the parameter
                        // tokens after it are not evaluated again.
                        if (image[i] == null
                            || (image[i].equ != null && (image[i].equ.Length > 1 && (image[i].equ[1] == '_' || image[i].equ[1] == '¦') ||
                            image[i].equ.Length > 2 && (image[i].equ[2] == '_' || image[i].equ[2] == '¦') ||
                            image[i].equ.Length > 3 && (image[i].equ[3] == '_' || image[i].equ[3] == '¦'))))
                            break;

                        // An operand with no text pushes a new TNumber built from its preset
                        // value.
                        if (image[i].type == EquType.Operand)
                            if (image[i].equ == null)
                                finish[finishNum++] = new TNumber(image[i].num);
                            else
                            {
                                // Only "@" is rewritten here. "e" and "π" tokens already hold
                                // number text from the first pass, and unknown names have already
                                // been rejected there.
                                if (image[i].equ == "@") image[i].equ = "0";

                                // x takes tmpX, passed through its string form and parsed back;
                                // otherwise the same imaginary and real parsing rules as in
                                // Evaluate apply.
                                finish[finishNum++] = new TNumber(image[i].equ.EndsWith("i") ? new TNumber(new TComplex(0, image[i].equ == "i" ? 1 : Convert.ToDouble(image[i].equ.TrimEnd('i')))) : image[i].equ == "x" ? Convert.ToDouble(tmpX.ToString()) : Convert.ToDouble(image[i].equ));
                            }
                        else
                        {
                            // Any exception thrown here abandons the current sample and is handled
                            // by the catch below.
                            DecisionPostfix(image[i]);
                            finishNum -= image[i].rev - 1;
                        }
                    }

                    // A result typed TSystem gives one value per matrix, so a result of two
                    // matrices produces two curves. Every value is formatted as fixed-point with
                    // 99 decimals and parsed back during encoding.
                    if (finish[0].type == EquVar.TSystem)
                    {
                        // The system is read through obj, so its matrices can be read by position.
                        TSystem currentSystem = (TSystem)finish[0].obj;
                        // Resizing here makes the curve count follow this sample's result.
                        tmpResult = new string[currentSystem.matrix.Length];

                        // Local i hides the field within this loop; each matrix is reduced to a
                        // double.
                        for (int i = 0; i < tmpResult.Length; i++)
                            tmpResult[i] = currentSystem.matrix[i].ToDouble().ToString("f99");
                    }
                    else
                        tmpResult[0] = finish[0].ToDouble().ToString("f99");

                }
                catch
                {
                    // On any failure, every entry of this sample becomes "NaN", keeping the count
                    // from the previous sample (one at the start), so curve positions stay aligned
                    // between samples.
                    tmpResult = new string[tmpResult.Length];

                    // Fills every curve slot with the literal "NaN", which the encoder below
                    // passes through.
                    for (int i = 0; i < tmpResult.Length; i++)
                        tmpResult[i] = "NaN";

                }

                // x advances after evaluation, so the next iteration samples startG + (i1 + 1)*hx.
                tmpX += hx;

                // Each value is encoded separately: "NaN" is copied through, and every other value
                // is mapped to a row.
                for (int i = 0; i < tmpResult.Length; i++)
                    if (double.IsNaN(Convert.ToDouble(tmpResult[i]))) result += "NaN¦"; else
                    {
                        // Rows count downward from the top: a value of maxG maps to 0 and a value
                        // of minG maps to n. For min -10, max 10, n 200 and hy 0.1, a value of 2.5
                        // gives j = 200 - 12.5 / 0.1 = 75.
                        double j = n - (Convert.ToDouble(tmpResult[i]) - minG) / hy;

                        // Values outside the range are clamped to the nearest edge row, including
                        // the infinities produced when hy is 0. NaN fails both comparisons and is
                        // left unchanged.
                        if (j < 0) { j = 0; } else if (j > n) { j = n; }

                        // Convert.ToInt32 rounds to the nearest integer, with halves going to the
                        // even neighbour, so 74.5 becomes 74.
                        try
                        {
                            // Each row number is followed by '¦', and the trailing one is trimmed
                            // after the loop.
                            result += Convert.ToInt32(j).ToString() + "¦";
                        }
                        catch
                        {
                            // Reached when j is NaN, for example when maxG equals minG and the
                            // value equals minG (0 / 0), because Convert.ToInt32 throws
                            // OverflowException for NaN.
                            result += "NaN¦";
                        }
                    }

                // Values within one sample are joined by '¦' and samples are separated by '_'; a
                // result with no matrices leaves an empty segment.
                result = result.TrimEnd('¦') + "_";
            }

            // The final '_' is removed and ";1}" appended. Two samples with one curve at rows 75
            // and 80 give "75_80;1}"; with two curves the output looks like "75¦120_80¦118;1}".
            return result.TrimEnd('_') + ";1}";
        }
    }

    /// <summary>
    /// One postfix token. equ holds text (an operator symbol, a function name or operand text), num
    /// holds a preset value, type picks operand, operator or function handling, and rev gives how
    /// many stack entries the token consumes.
    /// </summary>
    public class EquImage
    {
        /// <summary>
        /// For an operand, a null equ means the value comes from num. In GraphicsDecision, text
        /// with '_' or '¦' at index 1 to 3 marks a separator token.
        /// </summary>
        public string equ;
        /// <summary>
        /// A preset value. Evaluate reads it only when equ is null.
        /// </summary>
        public TNumber num;

        /// <summary>
        /// Decides whether Equ pushes the token as a value or passes it to DecisionPostfix.
        /// </summary>
        public EquType type;
        /// <summary>
        /// Arity: DecisionPostfix writes its result at finishNum - rev, and callers then drop rev -
        /// 1 entries. For functions it also takes part in choosing the branch, and it is never read
        /// for operand tokens.
        /// </summary>
        public int rev;

        /// <summary>
        /// A text token: num is set to null so that the text is parsed.
        /// </summary>
        public EquImage(string equ, EquType type, int rev)
        {
            this.equ = equ;
            num = null;

            this.type = type;
            this.rev = rev;
        }

        /// <summary>
        /// A value token: equ is set to null, so Evaluate pushes num without parsing.
        /// </summary>
        public EquImage(TNumber num, EquType type, int rev)
        {
            equ = null;
            this.num = num;

            this.type = type;
            this.rev = rev;
        }

        /// <summary>
        /// rev defaults to 0, which suits operand tokens, since their rev is never read.
        /// </summary>
        public EquImage(TNumber num, EquType type)
            : this(num, type, 0)
        {
        }

        /// <summary>
        /// Carries both fields. Evaluate parses equ whenever it is non-null and ignores num, while
        /// the first pass of GraphicsDecision pushes num whenever num is non-null.
        /// </summary>
        public EquImage(string equ, TNumber num, EquType type, int rev)
        {
            this.equ = equ;
            this.num = num;

            this.type = type;
            this.rev = rev;
        }

        /// <summary>
        /// Field-by-field copy. num is a reference type, so the copy shares the same TNumber
        /// object, and passing null throws NullReferenceException when the fields are read.
        /// </summary>
        public EquImage(EquImage value)
        {
            equ = value.equ;
            num = value.num;

            type = value.type;
            rev = value.rev;
        }

    }
}
