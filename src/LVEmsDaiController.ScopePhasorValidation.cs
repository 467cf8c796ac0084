/*
 * Checks the scope channel assignments and the phasor input settings against the mode of each
 * function controller, and returns an LVEmsGlobal.ErrorType code that names the first conflicting
 * resource. The scope validators fetch the channel-input array from scopeController and scan every
 * channel once per reserved input pair. The phasor validators ask phasorController whether a given
 * input is On or whether the phasor reference equals a given value. Each method starts at NoError
 * and assigns with no early return, so when several rules match, the rule that comes last in code
 * order sets the result. None of the methods writes to a field; they share only the partial
 * class's controller references.
 */
using System;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;


namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Default implementation of the IController interface
    /// </summary>
    public partial class LVEmsDaiController : MarshalByRefObject, IEmsDaiController, IController, IBufferController
    {
        #region Helper class functions
        #region LV9512_IGBT_Inverter
        /// <summary>
        /// Reports whether the scope channels clash with the inputs held by the IGBT inverter
        /// function. Every loop assigns to ret without stopping, so when several inputs clash, the
        /// code from the last matching loop is returned. Reordering the loops therefore changes
        /// which error the user sees. Types other than InductivePWMRectifier and CapacitivePWMRectifier return
        /// NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForPwmRectifier()
        {
            // Stays NoError unless a loop below matches. Every match overwrites this value, so the
            // return reflects the last matching loop, not the first.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeInput = new int[(int)LVEmsScope.ChannelEnum.Count];
            // The loops index this array from 0 up to ChannelEnum.Count - 1, so the array from
            // GetScopeChInput must hold at least that many entries, or indexing throws. The array
            // allocated on the line above is replaced here and never read.
            scopeInput = scopeController.GetScopeChInput();

            // GetPwmRectifierType is called here and again in the else-if, so the second branch
            // depends on the controller returning the same type on both calls.
            if (pwmRectifierController.GetPwmRectifierType() == LVEmsPwmRectifier.FunctionType.InductivePWMRectifier)
            {
                // Each loop scans every channel and does not break on a match. Several channels
                // holding the same input therefore give the same result as one channel holding it.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // A match on either the phasor or the current form of input 1 produces the CH1
                    // code at this point. A later loop may still replace it.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input1)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH1_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH3_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH4_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Current_Input4 also matched the channel 4 check above, so a scope using
                    // Current_Input4 ends up with E_YLSCOPECHB1_NOT_ALLOWED, not the channel 4
                    // code. For example, channels {Current_Input4, 0, 0, 0, 0, 0, 0, 0} first set
                    // CH4 in the loop above, and this loop then replaces it with CHB1.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHB1_NOT_ALLOWED;
                    }
                }

                // Current_Input3 already matched the CH3 loop. This later loop replaces that code
                // with CHB2, so Current_Input3 alone reports CHB2.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHB2_NOT_ALLOWED;
                    }
                }

                // Current_Input2 also matched the CH2 loop. Because this loop runs later,
                // Current_Input2 alone reports CHA2.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHA2_NOT_ALLOWED;
                    }
                }

                // This is the last loop, so it wins over every earlier one. A scope with
                // {Phasor_Input1, Phasor_Output0, ...} first sets CH1 and then returns CHA1. A
                // current input on its own ends as CHA1, CHA2, CHB2 or CHB1, and it never stays on
                // a CH1 to CH4 code. Only the Phasor_Input values can leave a CH1 to CH4 code, and
                // only when no later loop also matches.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output0 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input1)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHA1_NOT_ALLOWED;
                    }
                }
            }
            else if (pwmRectifierController.GetPwmRectifierType() == LVEmsPwmRectifier.FunctionType.CapacitivePWMRectifier)
            {
                // The feedback variant checks exactly the same inputs in the same order as
                // InductivePWMRectifier. A change to one branch's rules has to be mirrored here to keep
                // them in step.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Same pair as the inductive CH1 check. The CHA1 loop at the end of this
                    // branch overrides it for Current_Input1.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input1)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH1_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH3_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH4_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Current_Input4 overrides the CH4 code set just above, as it does in the
                    // inductive branch.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHB1_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHB2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHA2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output0 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input1)
                    {
                        // Last loop of the branch. Phasor_Output0 or Current_Input1 on any channel
                        // makes the result CHA1, whatever matched before.
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHA1_NOT_ALLOWED;
                    }
                }
            }

            // NoError means no channel matched. With no assignments at all, the result is still
            // NoError.
            return ret;
        }
        #endregion
        #region LV9596_Synchroscope
        /// <summary>
        /// Only phasor and current inputs 3 and 4 are reserved by the synchroscope. Any other
        /// synchroscope type, and any other channel, returns NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForSynchroscope()
        {
            // Starts at NoError. A synchroscope type other than SYNCHRONIZATION skips every check
            // and returns this value.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeInput = new int[(int)LVEmsScope.ChannelEnum.Count];
            // The loops read indexes 0 to ChannelEnum.Count - 1 of the array returned here.
            scopeInput = scopeController.GetScopeChInput();

            // Only the SYNCHRONIZATION type reserves scope inputs. Unlike the PWM rectifier and
            // STATCOM checks, inputs 1 and 2 and the output phasors are not checked.
            if (synchroscopeController.GetSynchroscopeType() == LVEmsSynchroscope.FunctionType.SYNCHRONIZATION)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Either the phasor or the current form of input 3 on any channel gives the
                    // synchroscope CH3 code.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSYNCSCOPECH3_NOT_ALLOWED;
                    }
                }

                // Runs after the CH3 loop. A scope holding both Phasor_Input3 and Current_Input4
                // returns the CH4 code.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSYNCSCOPECH4_NOT_ALLOWED;
                    }
                }
            }

            // NoError means that no channel held input 3 or 4 in either form, or that the type was
            // not SYNCHRONIZATION.
            return ret;
        }
        #endregion
        #region LV9598_Home_PowerSmartPower
        /// <summary>
        /// Some checks here apply to every home energy type and others only to DC or
        /// AC. The order matters because the last matching check sets the result.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForHomeEnergy()
        {
            // Overwritten by each matching loop below, so the last matching loop in this method's
            // fixed order sets the code.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeInput = new int[(int)LVEmsScope.ChannelEnum.Count];
            // Read once into a local so the DC test and the AC test compare the same value. A type
            // that is neither DC nor AC still runs the CH3, CH4 and CHB1 loops.
            LVEmsHomeEnergy.FunctionType homeEnergyType = homeEnergyController.GetHomeEnergyType();
            // Channel array indexed from 0 to ChannelEnum.Count - 1 by every loop below.
            scopeInput = scopeController.GetScopeChInput();

            // The DC-only checks cover input 2 and the A2 and B2 outputs. They run before the
            // shared checks, so those shared checks can override them.
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.DC)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Phasor_Input2 alone gives CH2. Current_Input2 also matches the next loop and
                    // ends as CHA2.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECH2_NOT_ALLOWED;
                    }
                }

                // Runs after the CH2 loop, so a DC scope with Current_Input2 reports CHA2 rather
                // than CH2.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECHA2_NOT_ALLOWED;
                    }
                }

                // Under DC, a match from Current_Input3 here is replaced by the shared CH3 loop
                // that follows. Only Phasor_Output3 keeps CHB2.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECHB2_NOT_ALLOWED;
                    }
                }
            }

            // This check runs for every home energy type, not only DC. Because it comes
            // after the DC CHB2 loop, Current_Input3 reports CH3 under DC. Under
            // AC, the CHB2 check below runs later and wins.
            for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
            {
                // For a DC scope with {Phasor_Output3, Current_Input3}, the CHB2 loop sets CHB2,
                // and this loop then changes the result to CH3.
                if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECH3_NOT_ALLOWED;
                }
            }

            // Unconditional as well. Current_Input4 here is later overridden by the CHB1 check at
            // below.
            for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
            {
                // Matches Phasor_Input4 or Current_Input4 for every home energy type.
                // Phasor_Input4 keeps this code unless a later AC or CHB1 check matches another
                // channel.
                if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECH4_NOT_ALLOWED;
                }
            }

            // For AC, the A2 and B2 checks come after the CH3 and CH4 checks. That
            // ordering makes Current_Input3 report CHB2 rather than CH3 for this type.
            if (homeEnergyType == LVEmsHomeEnergy.FunctionType.AC)
            {
                // Runs after the shared CH3 and CH4 loops. An AC scope with {Phasor_Input3,
                // Phasor_Output1} sets CH3 and then returns CHA2.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Current_Input2 matches here under AC. Under AC, Current_Input2 never
                    // produces the CH2 code, because that loop runs only for DC.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECHA2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Under AC this comes after the CH3 loop, so Current_Input3 reports CHB2 here.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECHB2_NOT_ALLOWED;
                    }
                }
            }

            // This is the last check and it runs for every type. Phasor_Output2 or Current_Input4
            // on any channel always makes the result CHB1.
            for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
            {
                if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                {
                    // Replaces any earlier code, including the CH4 code that Current_Input4 set
                    // two loops earlier.
                    ret = LVEmsGlobal.ErrorType.E_YLHOMESCOPECHB1_NOT_ALLOWED;
                }
            }

            // NoError means that no channel matched any check that applies to the current home
            // energy type.
            return ret;
        }
        #endregion
        #region LV9516_STATCOM
        /// <summary>
        /// Same input set and order as the PWM rectifier checks, but with STATCOM error codes. Only
        /// the STATCOM type is checked; any other type returns NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForStatCom()
        {
            // Other StatCom types skip the checks and return this NoError.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeInput = new int[(int)LVEmsScope.ChannelEnum.Count];
            // The loops read this array from index 0 to ChannelEnum.Count - 1.
            scopeInput = scopeController.GetScopeChInput();

            // The eight loops mirror the PWM rectifier order: the inputs 1 to 4 checks first, then
            // B1, B2, A2 and A1. A change to either list needs the same change in the other to
            // keep the two in step.
            if (statComController.GetStatComType() == LVEmsStatCom.FunctionType.STATCOM)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input1)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECH1_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECH2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECH3_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECH4_NOT_ALLOWED;
                    }
                }

                // Current_Input4 matched the CH4 loop above. This later loop turns it into the B1
                // code.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECHB1_NOT_ALLOWED;
                    }
                }

                // Current_Input3 reports the B2 code rather than CH3, because this loop runs after
                // the CH3 loop.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECHB2_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output1 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECHA2_NOT_ALLOWED;
                    }
                }

                // Final loop, so it overrides all earlier STATCOM codes when Phasor_Output0 or
                // Current_Input1 is on any channel.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output0 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input1)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSTATCOMSCOPECHA1_NOT_ALLOWED;
                    }
                }
            }

            // Returns NoError only if no channel held any of the checked inputs.
            return ret;
        }
        #endregion
        #region LV9599_DfigTest_Home_DFIGSmart
        /// <summary>
        /// Checks the scope channels and the external trigger source for the HOME_DFIG and
        /// DFIG_SMART types; any other DFIG type returns NoError. Both branches run identical
        /// checks in the same order. Channel loops run first and the trigger check runs last, so a
        /// trigger source of MotorStatorPower yields E_YLSCOPETGS_NOT_ALLOWED even when channels
        /// also clash. A change to one branch needs the same change in the other to keep them in
        /// step.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForDfig()
        {
            // Stays NoError for DFIG types other than HOME_DFIG and DFIG_SMART.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeInput = new int[(int)LVEmsScope.ChannelEnum.Count];
            // The trigger source is read before the type test and used only in the final check of
            // each branch.
            int trigSource = scopeController.GetTrigSourceExt();
            // The channel loops index this array up to ChannelEnum.Count - 1.
            scopeInput = scopeController.GetScopeChInput();

            if (dfigController.GetDfigType() == LVEmsDfig.FunctionType.HOME_DFIG)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // This check and the next two test a single input each, not a phasor and
                    // current pair.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.MotorStator_Power)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH340_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.MotorRotor_Power)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH341_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Gen_Power_Meter on any channel gives the GEN code, unless a later loop or
                    // the trigger check replaces it.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Gen_Power_Meter)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHGEN_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Phasor_Input4 keeps this code. Current_Input4 also matches the next loop and
                    // ends as SPE_TQE.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLDFIGSCOPECH4_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Runs after the CH4 loop, so Current_Input4 reports SPE_TQE rather than the
                    // CH4 code.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHSPE_TQE_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    // Current_Input3 is checked only in this loop for DFIG, so it always reports
                    // the B2 code unless the trigger check overrides it.
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLDFIGSCOPECHB2_NOT_ALLOWED;
                    }
                }

                // Checked after all the channel loops, so this trigger error replaces any channel
                // error. For example, Gen_Power_Meter on a channel together with a
                // MotorStatorPower trigger returns E_YLSCOPETGS_NOT_ALLOWED.
                if (trigSource == LVEmsScope.TriggerSource.MotorStatorPower)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLSCOPETGS_NOT_ALLOWED;
                }
            }
            else if (dfigController.GetDfigType() == LVEmsDfig.FunctionType.DFIG_SMART)
            {
                // Same sequence as the HOME_DFIG branch, so the same input yields the same code
                // for both types.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.MotorStator_Power)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH340_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.MotorRotor_Power)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECH341_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Gen_Power_Meter)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHGEN_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Input4 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLDFIGSCOPECH4_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output2 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input4)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSCOPECHSPE_TQE_NOT_ALLOWED;
                    }
                }

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                {
                    if (scopeInput[i] == LVEmsScope.ChannelInput.Phasor_Output3 || scopeInput[i] == LVEmsScope.ChannelInput.Current_Input3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLDFIGSCOPECHB2_NOT_ALLOWED;
                    }
                }

                // As in the HOME_DFIG branch, this overrides every channel error.
                if (trigSource == LVEmsScope.TriggerSource.MotorStatorPower)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLSCOPETGS_NOT_ALLOWED;
                }
            }

            // NoError for other DFIG types, or when no channel and no trigger rule matched.
            return ret;
        }
        #endregion
        #region LV9589_Chopper
        /// <summary>
        /// Checks phasor inputs only for the PhaseShifted and VoltageFred chopper types, and
        /// chooses the rule by the chopper's feedback setting. Each case tests whether a phasor
        /// input is On or whether the phasor reference equals a given value. Other chopper types
        /// return NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidatePhasorInputForChopper()
        {
            // Only one switch case can assign, so the result is either NoError or that case's
            // code.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;

            // GetChopperType is called once per comparison, so both calls must return the same
            // type for the test to mean one thing.
            if (chopperController.GetChopperType() == LVEmsChopper.FunctionType.PhaseShifted || chopperController.GetChopperType() == LVEmsChopper.FunctionType.VoltageFred)
            {
                // Feedback values without a case leave ret as NoError.
                switch (chopperController.GetChopperFeedback())
                {
                    // Vdc1 feedback conflicts with phasor input 3 being On or with the reference
                    // set to VddVoltageSense.
                    case LVEmsChopper.FeedbackEnum.Vdc1:
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLCLCSPH1_INPUT_ALREADY_ASSIGN;
                        }
                        break;

                    case LVEmsChopper.FeedbackEnum.Vdc2:
                        // Vdc2 feedback uses input 7 and the CurrentSense3 reference instead.
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLCLCSPH2_INPUT_ALREADY_ASSIGN;
                        }
                        break;

                    case LVEmsChopper.FeedbackEnum.Battery:
                        // Battery feedback is the union of the Vdc1 and Vdc2 conditions. Any one
                        // of the four terms gives the combined code.
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLCLCSPH1_AND_YLCLCSPH2_ALREADY_ASSIGN;
                        }
                        break;
                }
            }

            // NoError also covers a matching chopper type whose feedback has no case in the
            // switch.
            return ret;
        }
        #endregion
        #region LV9587_PMSM_Machine
        /// <summary>
        /// Manual Load and Out use the same three checks. Load in any other control mode returns
        /// NoError.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidatePhasorInputForPmsm()
        {
            // Stays NoError for PMSM types other than Load and Out, and for Load outside Manual
            // control mode.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;

            // Load is checked only in Manual mode. Out is checked in every mode.
            if (pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.Load)
            {
                if (pmsmController.GetPmsmControlMode() == LVEmsPmsm.ControlModeEnum.Manual)
                {
                    // Input 6 or the VdcVoltageSense2 reference gives SPH3. The two later checks
                    // can replace it.
                    if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLPMSMSPH3_INPUT_ALREADY_ASSIGN;
                    }
                    // Input 7 or the CurrentSense3 reference. This replaces SPH3 when both match.
                    if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLPMSMSPH4_INPUT_ALREADY_ASSIGN;
                    }
                    // Last of the three, so it wins. With inputs 6 and 3 both On, the result moves
                    // from SPH3 to SPH2.
                    if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLPMSMSPH2_INPUT_ALREADY_ASSIGN;
                    }
                }
            }
            else if (pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.Out)
            {
                // Same three checks and order as Manual Load. A change to one branch needs the
                // same change in the other to keep them in step.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLPMSMSPH3_INPUT_ALREADY_ASSIGN;
                }
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLPMSMSPH4_INPUT_ALREADY_ASSIGN;
                }
                // Input 3, or the VddVoltageSense reference, overrides the other two Out codes
                // here too.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLPMSMSPH2_INPUT_ALREADY_ASSIGN;
                }
            }

            return ret;
        }
        #endregion
        #region LV9585_AC_Controlled_DC_Motor
        /// <summary>
        /// Every thyristor type reserves at least one phasor input. DelayAndSequencingCircuit falls
        /// into the final else and then runs the feedback switch, which can replace
        /// that result.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidatePhasorInputForThyristor()
        {
            // May be set by the type branch and then replaced by the DelayAndSequencingCircuit
            // feedback switch below.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;

            // A17ThyristorTesting checks only input 7 and the CurrentSense3 reference.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.A17ThyristorTesting)
            {
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLTHPSH4_PHSR_INPUT_AN_DEFINED;
                }
            }
            else if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.ThyristorFeedback)
            {
                // ThyristorFeedback first checks input 7, which the input 3 check below can
                // replace.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLTHPSH4_PHSR_INPUT_AN_DEFINED;
                }

                // Runs second, so with inputs 7 and 3 both On the result is the SH3 code.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLTHPSH3_PHSR_INPUT_AN_DEFINED;
                }
            }
            else
            {
                // Every type not named above, DelayAndSequencingCircuit included, lands here and
                // checks input 3.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLTHPSH3_PHSR_INPUT_AN_DEFINED;
                }
            }

            // The type is read again. Only DelayAndSequencingCircuit runs the feedback switch, and
            // any case that assigns replaces the input 3 result from the else branch.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.DelayAndSequencingCircuit)
            {
                // A feedback value with no matching case, or a case whose condition is false,
                // keeps the input 3 result from above.
                switch (thyristorController.GetThyristorFeedback())
                {
                    // No speed feedback adds no check, so the result from the else branch stands.
                    case LVEmsThyristor.FeedbackEnum.No_Speed_Feedback:
                        break;

                    case LVEmsThyristor.FeedbackEnum.Vdc1:
                        // Vdc1 feedback conflicts with input 2 or the CurrentSense2 reference. For
                        // example, inputs 3 and 2 both On return the FEEDBACK code, not SH3.
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLTHPSH2_FEEDBACK_INPUT_ALREADY_ASSIGN;
                        }
                        break;
                    
                    case LVEmsThyristor.FeedbackEnum.Vdc2:
                        // Vdc2 feedback reuses the SH4 code also given by the A17ThyristorTesting
                        // check.
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLTHPSH4_PHSR_INPUT_AN_DEFINED;
                        }
                        break;
                    
                    case LVEmsThyristor.FeedbackEnum.BatteryVoltage:
                        // Battery-voltage feedback needs inputs 2 and 7 together; either one in
                        // use triggers the combined error.
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2 || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLTHPSH2_PYLTHPSH4_FEEDBACK_INPUT_ALREADY_ASSIGN;
                        }
                        break;

                    case LVEmsThyristor.FeedbackEnum.Voltage:
                        // Voltage feedback applies the same test and code as Vdc1.
                        if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                        {
                            ret = LVEmsGlobal.ErrorType.E_YLTHPSH2_FEEDBACK_INPUT_ALREADY_ASSIGN;
                        }
                        break;
                }
            }

            // For DelayAndSequencingCircuit, the feedback code wins when its case matches.
            // Otherwise the input 3 result is returned.
            return ret;
        }
        #endregion
        #region LV9584_SVC
        /// <summary>
        /// Checks phasor inputs only for the Svc type. Input 3 is always checked, and the control
        /// mode adds more checks. Because the mode checks run later, their codes replace the input
        /// 3 code.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidatePhasorInputForSvc()
        {
            // Stays NoError for SVC types other than Svc.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;

            if (svcController.GetSvcType() == LVEmsSvc.FunctionType.Svc)
            {
                // Checked for every Svc control mode, and replaced by any mode check below that
                // matches.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLSVCSPH2_INPUT_ALREADY_ASSIGN;
                }

                // In ReactivePowerControl mode, input 2 or the CurrentSense2 reference gives SPH1
                // and overrides SPH2.
                if (svcController.GetSvcModeSVC() == LVEmsSvc.CtrlModeSVC.ReactivePowerControl)
                {
                    if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSVCSPH1_NOT_ALLOWED;
                    }
                }

                // GetSvcModeSVC is read again here. Only one of the two mode blocks can match if
                // the call returns the same mode both times.
                if (svcController.GetSvcModeSVC() == LVEmsSvc.CtrlModeSVC.VoltageControl)
                {
                    // Input 6 or the VdcVoltageSense2 reference gives SPH3 in VoltageControl mode.
                    if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSVCSPH3_INPUT_ALREADY_ASSIGN;
                    }

                    // Last check in VoltageControl mode. With inputs 3, 6 and 7 all On, the result
                    // goes SPH2, then SPH3, then SPH4.
                    if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                    {
                        ret = LVEmsGlobal.ErrorType.E_YLSVCSPH4_INPUT_ALREADY_ASSIGN;
                    }
                }
            }

            // NoError when the type is not Svc or when no applicable input or reference matched.
            return ret;
        }
        #endregion
        #region LV9583_Power_Converter_DC_Generator
        /// <summary>
        /// Every generator type reserves inputs 6, 7, 2 and 3. Only MagneticPole and
        /// PermanentMagnetGenerator also reserve input 1. The input 3 check is always last, so it
        /// wins over the others.
        /// </summary>
        private LVEmsGlobal.ErrorType ValidatePhasorInputForGenerator()
        {
            // Stays NoError for generator control types other than the four tested below.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;

            // MagneticPole and PermanentMagnetGenerator each run five checks: inputs 6, 7, 1, 2
            // and 3. Variable and Droop each skip the input 1 check.
            if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.MagneticPole)
            {
                // Input 6 or the VdcVoltageSense2 reference. Any of the later checks can override
                // this code.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH4_AN_ALREADY_ASSIGN;
                }

                // Input 1 or the CurrentSense1 reference is checked only in this branch and in the
                // PermanentMagnetGenerator branch.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input1) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense1)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH1_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH2_AN_ALREADY_ASSIGN;
                }

                // Input 3 or the VddVoltageSense reference gives the PHSR code. With inputs 1 and
                // 3 both On, SPH1 is replaced by this code.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_PHSR_INPUT_AN_DEFINED;
                }
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.Variable)
            {
                // Variable uses the same order minus the input 1 check, so input 3 still overrides
                // the rest.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH4_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH2_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_PHSR_INPUT_AN_DEFINED;
                }
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.Droop)
            {
                // Droop matches Variable check for check. A change to one needs the same change in
                // the other to keep them in step.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH4_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH2_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_PHSR_INPUT_AN_DEFINED;
                }
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.PermanentMagnetGenerator)
            {
                // PermanentMagnetGenerator repeats the MagneticPole sequence, including input 1.
                if (phasorController.GetPhasorInput(LVEmsPhasor.Input6) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VdcVoltageSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input7) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense3)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH4_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input1) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense1)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH1_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input2) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.CurrentSense2)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH2_AN_ALREADY_ASSIGN;
                }

                if (phasorController.GetPhasorInput(LVEmsPhasor.Input3) == OnOffEnumFullText.On || phasorController.GetPhasorRef() == LVEmsPhasor.PhasorRef.VddVoltageSense)
                {
                    ret = LVEmsGlobal.ErrorType.E_YLGENSPH3_PHSR_INPUT_AN_DEFINED;
                }
            }

            // For the four named types, NoError means that inputs 6, 7, 2 and 3 (and 1 where
            // checked) are Off and the reference matches none of the checked values.
            return ret;
        }
        #endregion
        #endregion
    }
}
