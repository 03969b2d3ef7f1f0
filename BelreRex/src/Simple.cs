/*
 * Walks a postfix array of EquImage tokens and rewrites it. For each FuncName token that is a
 * differential or one of the three DeSolve kinds, it gathers that token's operand subexpressions
 * by a backward count over rev. It then computes a replacement through Dif and splices the result
 * in place of the operands and the token. The working array and the loop index live in fields, so
 * each splice swaps in a new array and moves the index to the end of the inserted tokens before
 * scanning goes on.
 */
using System;
using CanvasCalcLibrary;

namespace BelreRex
{
    public class Simple
    {
        /// <summary>
        /// Working array. It starts as the caller's array and is replaced by a new, resized array
        /// after each splice.
        /// </summary>
        private EquImage[] image;
        private int finishNum;
        /// <summary>
        /// Loop index kept as a field, because each splice resets it so the scan resumes right
        /// after the inserted result.
        /// </summary>
        private int i;

        public Simple()
        {
        }


        /// <summary>
        /// Tokens outside a rewritten call are copied into each new array unchanged, in their
        /// original order.
        /// </summary>
        public EquImage[] SimpleDecision(EquImage[] value, ParamWizard param)
        {
            Dif dif = new Dif();
            Equ equ = new Equ();
            image = value;
            finishNum = 0;
            for (i = 0; i < image.Length; i++)
            {
                if (image[i].type == CanvasControl.CtrlType.FuncName)
                {
                    if (image[i].equ == CanvasControl.Type[(int)OptionSettings.Differential])
                    {
                        // One slice per operand, filled from the last operand to the first through
                        // j.
                        OPZAlg[] ar = new OPZAlg[image[i].rev];
                        // cur counts operands still open, temp is the count expected after the
                        // next operand closes, end is the right edge of the operand being
                        // gathered, and temp1 is the total number of operand tokens taken.
                        int cur = image[i].rev, temp = image[i].rev, end = i - 1, j = ar.Length - 1, temp1 = 0;
                        for (int k = i - 1; k >= 0; k--)
                        {
                            // Each token adds its rev minus one, so a rev 0 leaf closes one
                            // pending slot. Example: for [x, y, f] with f.rev 2, at y cur drops
                            // from 2 to 1 and ar[1] is [y]; at x cur drops to 0, ar[0] is [x],
                            // temp1 is 2, and the walk stops.
                            cur += image[k].rev - 1;
                            if (cur == temp - 1)
                            {
                                // When cur reaches temp minus one, the tokens from k to end form
                                // one complete operand.
                                ar[j] = new OPZAlg(new EquImage[(end - k + 1)]);
                                for (int l = k, temp2 = 0; l <= end; l++, temp2++, temp1++)
                                {
                                    ar[j].arr[temp2] = image[l];
                                }
                                temp--;
                                j--;
                                end = k - 1;
                            }
                            if (cur <= 0)
                            {
                                break;
                            }
                        }
                        // ищет количество символов, относящихся к Дифференциалу
                        EquImage[] temp5 = new EquImage[temp1 + 1];
                        // Copies the operand tokens plus the function token itself, from index i -
                        // temp1 through i, into new EquImage objects.
                        for (int k = i, l = temp5.Length - 1; k >= i - temp1; k--, l--)
                        {
                            temp5[l] = new EquImage(image[k].equ, image[k].num, image[k].type, image[k].rev);
                        }
                        // составляет массив из символов, относящихся к Дифференциалу
                        var temp3 = dif.DifDec(param.Alternative(temp5, new EquImage[] { ar[1].arr[0] })).dif.ToNumEI();
                        // решает Дифференциал
                        EquImage[] temp4 = new EquImage[image.Length + temp3.Length - 1 - temp1];
                        // The call above reads ar[1], so a differential needs a rev of at least
                        // two. The new length drops the operands and the function token and adds
                        // the result. Example: for length 5, i 2, temp1 2 and a 4-token result,
                        // there are 6 tokens, with the result at 0 to 3 and the old tokens 3 and 4
                        // at 4 and 5.
                        int n = 0;
                        for (n = 0; n < i - temp1; n++)
                        {
                            temp4[n] = image[n];
                        }
                        for (int k = 0; k < temp3.Length; k++, n++)
                        {
                            temp4[n] = temp3[k];
                        }
                        for (int k = i + 1; k < image.Length; k++, n++)
                        {
                            temp4[n] = image[k];
                        }
                        // Moves i onto the last inserted token, 3 in that example, so the loop's
                        // i++ goes past the result.
                        i = i + temp3.Length - 1 - temp1;
                        image = temp4;
                        //редактирует массив наподобие - ddt   xyz -> d/dt(xyz)
                    }

                    else if (image[i].equ == CanvasControl.Type[(int)OptionSettings.DeSolve] ||
                        image[i].equ == CanvasControl.Type[(int)OptionSettings.SimplifyDeSolve] ||
                        image[i].equ == CanvasControl.Type[(int)OptionSettings.SimplifyDeSolve1])
                    {
                        OPZAlg[] ar = new OPZAlg[image[i].rev];
                        #region OPZ
                        int cur = image[i].rev, temp = image[i].rev, end = i - 1, j = ar.Length - 1, temp1 = 0;
                        for (int k = i - 1; k >= 0; k--)
                        {
                            cur += image[k].rev - 1;
                            if (cur == temp - 1)
                            {
                                ar[j] = new OPZAlg(new EquImage[(end - k + 1)]);
                                for (int l = k, temp2 = 0; l <= end; l++, temp2++, temp1++)
                                {
                                    ar[j].arr[temp2] = image[l];
                                }
                                temp--;
                                j--;
                                end = k - 1;
                            }
                            if (cur <= 0)
                            {
                                break;
                            }
                        }
                        #endregion OPZ
                        // ищет количество символов, относящихся к Дифференциалу
                        ar[0].arr = param.Alternative(ar[0].arr, new EquImage[] { ar[1].arr[0] });
                        // The enclosing condition matches exactly one of the three branches below,
                        // so temp5 is set before use.
                        EquImage[] temp5 = null;
                        if (image[i].equ == CanvasControl.Type[(int)OptionSettings.DeSolve])
                            temp5 = dif.SymbolSimplify(ar[0].arr);
                        else if (image[i].equ == CanvasControl.Type[(int)OptionSettings.SimplifyDeSolve])
                        {
                            // The two iteration kinds also read ar[2] and ar[3], so they need a
                            // rev of at least four.
                            ar[2].arr = param.Alternative(ar[2].arr);
                            ar[3].arr = param.Alternative(ar[3].arr);
                            temp5 = dif.SymbolIteration(ar, true);
                        }
                        else if (image[i].equ == CanvasControl.Type[(int)OptionSettings.SimplifyDeSolve1])
                        {
                            ar[2].arr = param.Alternative(ar[2].arr);
                            ar[3].arr = param.Alternative(ar[3].arr);
                            temp5 = dif.SymbolIteration(ar, false);
                        }
                        // решает Дифференциал
                        EquImage[] temp4 = new EquImage[image.Length + temp5.Length - 1 - temp1];
                        // Same splice as in the differential branch, with temp5 as the
                        // replacement.
                        int n = 0;
                        for (n = 0; n < i - temp1; n++)
                        {
                            temp4[n] = image[n];
                        }
                        for (int k = 0; k < temp5.Length; k++, n++)
                        {
                            temp4[n] = temp5[k];
                        }
                        for (int k = i + 1; k < image.Length; k++, n++)
                        {
                            temp4[n] = image[k];
                        }
                        i = i + temp5.Length - 1 - temp1;
                        image = temp4;
                    }
                    // After a splice, image[i] is the last inserted token rather than the function
                    // token, so that token's rev feeds this running total.
                    finishNum = finishNum - image[i].rev + 1;
                }
            }

            // If no token matched, this is the same array that was passed in.
            return image;
        }
    }
}
