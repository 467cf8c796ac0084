using System;

namespace RaltaLia.GarmeTec.LVEmsCommon
{
    /// <summary>
    /// Measurements on one channel's samples: RMS, DC, frequency, and the FFT used by the harmonic
    /// analyser and the phasors.
    /// </summary>
    public class LVInstrumentsCalcul
    {
        private float[] data;

        public LVInstrumentsCalcul(float[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Mean of the samples.
        /// </summary>
        public double CalculDC()
        {
            double sum = 0;

            for (int i = 0; i < this.data.Length; i++)
            {
                sum += this.data[i];
            }
            return sum / this.data.Length;
        }

        /// <summary>
        /// RMS without DC: the RMS of the samples less their mean.
        /// </summary>
        public double CalculRMS()
        {
            double dc = this.CalculDC();
            double sum = 0;
            double x;

            for (int i = 0; i < this.data.Length; i++)
            {
                x = this.data[i] - dc;
                sum += x * x;
            }
            return Math.Sqrt(sum / this.data.Length);
        }

        /// <summary>
        /// RMS with DC, so that RMSTotal² = RMS² + DC².
        /// </summary>
        public double CalculRMSTotal()
        {
            double sum = 0;

            for (int i = 0; i < this.data.Length; i++)
            {
                sum += (double)this.data[i] * this.data[i];
            }
            return Math.Sqrt(sum / this.data.Length);
        }

        /// <summary>
        /// Frequency in Hz from the rising crossings of the mean, samplePeriod being in seconds, or
        /// from the falling ones where fewer than two rising crossings fall in the window (a window
        /// of two periods can lose one past its last sample). Each crossing time is interpolated
        /// linearly between the two samples around it, and the frequency is the number of whole
        /// periods between the first and the last crossing over the time between them. Fewer than
        /// two crossings either way give 0.
        /// </summary>
        public double CalculFrequency(double samplePeriod)
        {
            double mean = this.CalculDC();
            double[] first = new double[2];
            double[] last = new double[2];
            double crossing;
            int[] nbCrossings = new int[2];
            int way;

            for (int i = 1; i < this.data.Length; i++)
            {
                if ((this.data[i - 1] < mean) != (this.data[i] < mean))
                {
                    // 0 for a rising crossing, 1 for a falling one.
                    way = (this.data[i] >= mean) ? 0 : 1;
                    crossing = (i - 1) + (mean - this.data[i - 1]) / (this.data[i] - this.data[i - 1]);
                    if (nbCrossings[way] == 0)
                    {
                        first[way] = crossing;
                    }
                    last[way] = crossing;
                    nbCrossings[way]++;
                }
            }

            way = (nbCrossings[0] < 2) ? 1 : 0;
            if (nbCrossings[way] < 2)
            {
                return 0;
            }
            return (nbCrossings[way] - 1) / ((last[way] - first[way]) * samplePeriod);
        }

        /// <summary>
        /// In-place transform of n points (n a power of two) on a 1-based array: on entry data[1..n]
        /// holds the real parts and data[n+1..2n] the imaginary parts, index 0 is unused. Bin k is
        /// the sum over j of x[j]·exp(isign·2πi·j·k/n), not normalised: a cosine of amplitude A and
        /// phase φ filling m whole periods gives A·n/2 in bin m, and a DC value D gives D·n in bin 0.
        /// On return data[1..n] holds the magnitudes of bins 0..n-1 and data[n+1..2n] their phases
        /// in radians. With isign = 1 the phase of that cosine's bin is -φ.
        /// </summary>
        public static void CalculFFT(ref float[] data, ulong n, int isign)
        {
            int nb = (int)n;
            double[] re = new double[nb];
            double[] im = new double[nb];
            double tmp, wRe, wIm, uRe, uIm, tRe, tIm, angle;
            int j, bit;

            for (int i = 0; i < nb; i++)
            {
                re[i] = data[i + 1];
                im[i] = data[i + 1 + nb];
            }

            // Bit-reversal permutation.
            j = 0;
            for (int i = 1; i < nb; i++)
            {
                bit = nb >> 1;
                while ((j & bit) != 0)
                {
                    j ^= bit;
                    bit >>= 1;
                }
                j |= bit;
                if (i < j)
                {
                    tmp = re[i];
                    re[i] = re[j];
                    re[j] = tmp;
                    tmp = im[i];
                    im[i] = im[j];
                    im[j] = tmp;
                }
            }

            // Butterflies, doubling the transform length at each pass.
            for (int len = 2; len <= nb; len <<= 1)
            {
                angle = isign * 2 * Math.PI / len;
                for (int start = 0; start < nb; start += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        wRe = Math.Cos(angle * k);
                        wIm = Math.Sin(angle * k);
                        uRe = re[start + k];
                        uIm = im[start + k];
                        tRe = re[start + k + len / 2] * wRe - im[start + k + len / 2] * wIm;
                        tIm = re[start + k + len / 2] * wIm + im[start + k + len / 2] * wRe;
                        re[start + k] = uRe + tRe;
                        im[start + k] = uIm + tIm;
                        re[start + k + len / 2] = uRe - tRe;
                        im[start + k + len / 2] = uIm - tIm;
                    }
                }
            }

            for (int i = 0; i < nb; i++)
            {
                data[i + 1] = (float)Math.Sqrt(re[i] * re[i] + im[i] * im[i]);
                data[i + 1 + nb] = (float)Math.Atan2(im[i], re[i]);
            }
        }
    }
}
