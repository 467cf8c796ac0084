/*
 * Checks whether the harmonic input selected on harmonicController clashes with how another
 * function is set up. There is one method for each function: PWM rectifier, STATCOM, synchroscope,
 * home energy and DFIG. Each method reads that function's type from its own controller and
 * compares the harmonic input number with the inputs that type reserves. It returns an ErrorType
 * naming both the function and the clashing input, or NoError. Going by the error names, inputs
 * 1-4 map to E1-E4, 5-8 to I1-I4 and 9-11 to AI1-AI3. The methods only read controller state and
 * change nothing, so calling them in any order gives the same results.
 */
using System;
using System.Windows;


using RaltaLia.Acq;

using RaltaLia.GarmeTec.LVEmsCommon;
using RaltaLia.Settings;

namespace RaltaLia.GarmeTec.Acq
{
    public partial class LVEmsDaiController : MarshalByRefObject, RaltaLia.GarmeTec.LVEmsCommon.IEmsDaiController, IController, IBufferController
    {

        /// <summary>
        /// Returns the conflict for the selected harmonic input, or NoError. Each branch assigns, so a
        /// later matching test overrides an earlier one, but only one can match because the input
        /// is a single value.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateHarmonicInputForPwmRectifier()
        {
            // Starting at NoError means a type outside both rectifier branches, or an input no
            // test matches (such as 0 or 9), returns NoError.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;
            // In both three-phase and single-phase modes, the rectifier blocks every input from 1
            // to 8. Inputs 1-4 map to E1-E4 and 5-8 map to I1-I4.
            if (pwmRectifierController.GetPwmRectifierType() == LVEmsPwmRectifier.FunctionType.InductivePWMRectifier)
            {
                // GetHarmonicInput is called again for every test rather than read once; with
                // input 6 under the inductive type, only the test for 6 matches and the method
                // returns HarmonicInputForbiddenForPwmRectifierI2.
                if (harmonicController.GetHarmonicInput() == 5)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI1;
                }
                if (harmonicController.GetHarmonicInput() == 6)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI2;
                }
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI3;
                }
                if (harmonicController.GetHarmonicInput() == 8)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI4;
                }
                if (harmonicController.GetHarmonicInput() == 1)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE1;
                }
                if (harmonicController.GetHarmonicInput() == 2)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE2;
                }
                if (harmonicController.GetHarmonicInput() == 3)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE3;
                }
                if (harmonicController.GetHarmonicInput() == 4)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE4;
                }
            }
            else if (pwmRectifierController.GetPwmRectifierType() == LVEmsPwmRectifier.FunctionType.CapacitivePWMRectifier)
            {
                // The capacitive branch repeats the inductive table exactly, so the blocked inputs
                // do not depend on which rectifier type is set; changing one table without the
                // other would make the two types differ.
                if (harmonicController.GetHarmonicInput() == 5)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI1;
                }
                if (harmonicController.GetHarmonicInput() == 6)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI2;
                }
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI3;
                }
                if (harmonicController.GetHarmonicInput() == 8)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierI4;
                }
                if (harmonicController.GetHarmonicInput() == 1)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE1;
                }
                if (harmonicController.GetHarmonicInput() == 2)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE2;
                }
                if (harmonicController.GetHarmonicInput() == 3)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE3;
                }
                if (harmonicController.GetHarmonicInput() == 4)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForPwmRectifierE4;
                }
            }
            // Returns the last error assigned, which for any single input value is the only one.
            return error;
        }

        /// <summary>
        /// The STATCOM check reads the STATCOM controller's type. Only the STATCOM type blocks
        /// inputs, and it blocks the same 1-8 range as the rectifier.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateHarmonicInputForStatCom()
        {
            // Every type other than STATCOM returns this NoError for every input.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;
            // STATCOM never blocks inputs 9-11, so with STATCOM set and input 10 the result stays
            // NoError.
            if (statComController.GetStatComType() == LVEmsStatCom.FunctionType.STATCOM)
            {
                // The numbers match the rectifier table, but the errors are STATCOM-specific, so
                // when input 5 clashes with both functions the two errors still differ.
                if (harmonicController.GetHarmonicInput() == 5)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComI1;
                }
                if (harmonicController.GetHarmonicInput() == 6)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComI2;
                }
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComI3;
                }
                if (harmonicController.GetHarmonicInput() == 8)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComI4;
                }
                if (harmonicController.GetHarmonicInput() == 1)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComE1;
                }
                if (harmonicController.GetHarmonicInput() == 2)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComE2;
                }
                if (harmonicController.GetHarmonicInput() == 3)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComE3;
                }
                if (harmonicController.GetHarmonicInput() == 4)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForStatComE4;
                }
            }
            // The result is NoError unless the type is STATCOM and the input lies in 1-8.
            return error;
        }

        /// <summary>
        /// Only the SYNCHRONIZATION synchroscope type blocks anything, and it blocks only inputs 3 and 4 (E3,
        /// E4).
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateHarmonicInputForSynchroscope()
        {
            // The result stays NoError for inputs 1, 2 and 5-11 even when synchronization is
            // active.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;
            if (synchroscopeController.GetSynchroscopeType() == LVEmsSynchroscope.FunctionType.SYNCHRONIZATION)
            {
                // Example: with SYNCHRONIZATION set and input 3, this assigns
                // HarmonicInputForbiddenForSynchroscopeE3; the test for 4 then fails, so that
                // value is kept.
                if (harmonicController.GetHarmonicInput() == 3)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForSynchroscopeE3;
                }
                if (harmonicController.GetHarmonicInput() == 4)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForSynchroscopeE4;
                }
            }
            return error;
        }

        /// <summary>
        /// Blocks depend on the home-energy type. DC adds E2, I2 and I3. AC adds I2 and
        /// I3.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateHarmonicInputForHomeEnergy()
        {
            // The typed branches and the unconditional checks below all write to this one
            // variable; their inputs never overlap, so no later test overwrites an earlier match.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;
            // The DC and AC tests are separate ifs, not else-if, and each reads the type again;
            // because the type is one value, at most one of the two branches runs.
            if (homeEnergyController.GetHomeEnergyType() == LVEmsHomeEnergy.FunctionType.DC)
            {
                // Input 2 is the only input whose result depends on DC versus AC: DC returns
                // HarmonicInputForbiddenForHomeEnergyE2, while AC returns NoError.
                if (harmonicController.GetHarmonicInput() == 2)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyE2;
                }
                if (harmonicController.GetHarmonicInput() == 6)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyI2;
                }
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyI3;
                }
            }
            if (homeEnergyController.GetHomeEnergyType() == LVEmsHomeEnergy.FunctionType.AC)
            {
                // AC shares I2 and I3 with DC, so inputs 6 and 7 give the same error under either
                // type.
                if (harmonicController.GetHarmonicInput() == 6)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyI2;
                }
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyI3;
                }
            }
            // Inputs 8, 3 and 4 (I4, E3, E4) are blocked whatever the home-energy type is,
            // including types that match neither branch above.
            if (harmonicController.GetHarmonicInput() == 8)
            {
                // Input 8 gives HarmonicInputForbiddenForHomeEnergyI4 whether the type is DC or
                // AC, so no typed branch needs its own I4 test.
                error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyI4;
            }
            if (harmonicController.GetHarmonicInput() == 3)
            {
                error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyE3;
            }
            if (harmonicController.GetHarmonicInput() == 4)
            {
                error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForHomeEnergyE4;
            }
            // Inputs 1, 5 and 9-11 always return NoError here. Input 2 returns NoError when the
            // type is not DC. Inputs 6 and 7 return NoError only when the type is neither DC nor
            // AC.
            return error;
        }

        /// <summary>
        /// The generator and motor types block the same inputs: 9-11 (AI1-AI3), 7 (I3), 8 (I4) and
        /// 4 (E4). Any other type blocks nothing.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateHarmonicInputForDfig()
        {
            // NoError is returned for any type other than Generator or Motor, and for inputs 1-3,
            // 5 and 6 under either of those types.
            LVEmsGlobal.ErrorType error = LVEmsGlobal.ErrorType.NoError;
            // Because Motor is tested in an else-if, the type is read a second time only when it
            // is not Generator.
            if (dfigController.GetDfigType() == LVEmsDfig.FunctionType.Generator)
            {
                // Example: Generator with input 10 matches only this block's second test and
                // returns HarmonicInputForbiddenForDfigAI2.
                if (harmonicController.GetHarmonicInput() == 9)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigAI1;
                }
                if (harmonicController.GetHarmonicInput() == 10)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigAI2;
                }
                if (harmonicController.GetHarmonicInput() == 11)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigAI3;
                }
                // Apart from the AI inputs, only I3, I4 and E4 are blocked; I1, I2 and E1-E3 stay
                // free for harmonics.
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigI3;
                }
                if (harmonicController.GetHarmonicInput() == 8)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigI4;
                }
                if (harmonicController.GetHarmonicInput() == 4)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigE4;
                }
            }
            else if (dfigController.GetDfigType() == LVEmsDfig.FunctionType.Motor)
            {
                // The Motor table copies the Generator table test for test, so both types give the
                // same result for every input; keeping them equal means editing both blocks
                // together.
                if (harmonicController.GetHarmonicInput() == 9)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigAI1;
                }
                if (harmonicController.GetHarmonicInput() == 10)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigAI2;
                }
                if (harmonicController.GetHarmonicInput() == 11)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigAI3;
                }
                if (harmonicController.GetHarmonicInput() == 7)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigI3;
                }
                if (harmonicController.GetHarmonicInput() == 8)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigI4;
                }
                if (harmonicController.GetHarmonicInput() == 4)
                {
                    error = LVEmsGlobal.ErrorType.HarmonicInputForbiddenForDfigE4;
                }
            }
            // Returns the single matching error, or NoError.
            return error;
        }
    }
}
