/*
 * Checks the signals enabled on the metering block, or routed to scope channels, against the
 * function type set on a sub-controller, and turns a conflict into an error code. Each validator
 * reads the current settings from the metering or scope controller and from one function
 * controller, starts from NoError, and overwrites the result every time a forbidden signal is
 * found. The returned code therefore belongs to the last matching check in source order, not the
 * first. Metering validators test one flag per port, while scope validators scan every channel's
 * selector value and the PMSM one also checks the external trigger source. None of them changes
 * any controller, so each result reflects only the settings at the moment of the call.
 */
using System;
using RaltaLia.Acq;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.GarmeTec.Acq
{
    public partial class LVEmsDaiController : MarshalByRefObject, IEmsDaiController, IController, IBufferController
    {
		#region validation fuction
        /// <summary>
        /// Validate the input-matrix for the PWM-Rectifier configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForPwmRectifier()
        {
            // ret is overwritten by each matching check below, so when several forbidden ports are
            // enabled the last one in this sequence decides the result; for example, with V1 and Q
            // both enabled the method returns _9, not _2.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] meteringInput = new bool[(int)LVEmsMetering.PortIndex.Count];

            // GetInputEnabled supplies one enabled flag per metering port. The indexing below
            // assumes the array reaches every PortIndex used here.
            meteringInput = meteringController.GetInputEnabled();
            // Only the inductive and capacitive types are checked. Any other rectifier type falls
            // through both branches and returns NoError.
            if (pwmRectifierController.GetPwmRectifierType() == LVEmsPwmRectifier.FunctionType.InductivePWMRectifier)
            {
                // The codes do not follow port order. V1, V2, V3 and V4 map to _2, _6, _3 and _7,
                // I1 and I2 map to _4 and _8, and P and Q map to _5 and _9.
                if (meteringInput[(int)LVEmsMetering.PortIndex.V1])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_2;                

                if (meteringInput[(int)LVEmsMetering.PortIndex.V2])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_6;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V3])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_3;               

                if (meteringInput[(int)LVEmsMetering.PortIndex.V4])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_7;              

                // Current ports are rejected after the voltage ports, so an enabled current port
                // takes priority over any enabled voltage port.
                if (meteringInput[(int)LVEmsMetering.PortIndex.I1])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_4;

                if (meteringInput[(int)LVEmsMetering.PortIndex.I2])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_8;

                // P and Q are checked last, so either of them outranks every voltage or current
                // code; Q alone wins over all others.
                if (meteringInput[(int)LVEmsMetering.PortIndex.P])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_5;
                
                if (meteringInput[(int)LVEmsMetering.PortIndex.Q])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_9;
            }
            else if (pwmRectifierController.GetPwmRectifierType() == LVEmsPwmRectifier.FunctionType.CapacitivePWMRectifier)
            {
                // The capacitive branch rejects the same eight ports with the same codes and in
                // the same order as the inductive branch, so both types give identical results
                // here.
                if (meteringInput[(int)LVEmsMetering.PortIndex.V1])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_2;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V2])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_6;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V3])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_3;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V4])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_7;

                if (meteringInput[(int)LVEmsMetering.PortIndex.I1])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_4;

                if (meteringInput[(int)LVEmsMetering.PortIndex.I2])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_8;

                if (meteringInput[(int)LVEmsMetering.PortIndex.P])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_5;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Q])
                    ret = LVEmsGlobal.ErrorType.PwmRectifier_ValidateMeteringInput_9;
            }
            // NoError here means either no forbidden port was enabled or the rectifier type is
            // neither inductive nor capacitive.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the STATCOM configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForStatCom()
        {
            // Same overwrite rule as the other validators: the last matching port decides the
            // returned code.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] meteringInput = new bool[(int)LVEmsMetering.PortIndex.Count];

            meteringInput = meteringController.GetInputEnabled();
            // Only the STATCOM function type is checked; any other type returns NoError without
            // looking at the flags.
            if (statComController.GetStatComType() == LVEmsStatCom.FunctionType.STATCOM)
            {
                // The port-to-code mapping mirrors the PWM-rectifier one: V1 gives _2, V2 _6, V3
                // _3, V4 _7, I1 _4, I2 _8, P _5 and Q _9.
                if (meteringInput[(int)LVEmsMetering.PortIndex.V1])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_2;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V2])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_6;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V3])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_3;

                if (meteringInput[(int)LVEmsMetering.PortIndex.V4])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_7;

                if (meteringInput[(int)LVEmsMetering.PortIndex.I1])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_4;

                if (meteringInput[(int)LVEmsMetering.PortIndex.I2])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_8;

                if (meteringInput[(int)LVEmsMetering.PortIndex.P])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_5;

                // Q is checked last, so with Q and any other port enabled the method returns _9.
                if (meteringInput[(int)LVEmsMetering.PortIndex.Q])
                    ret = LVEmsGlobal.ErrorType.STATCOM_ValidateMeteringInput_9;
            }
            // The result is NoError unless the type is STATCOM and at least one of the eight ports
            // is enabled.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the Synchroscope configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForSynchroscope()
        {
            // Starts at NoError and is overwritten by each forbidden port found below.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] meteringInput = new bool[(int)LVEmsMetering.PortIndex.Count];

            meteringInput = meteringController.GetInputEnabled();
            // Only the SYNCHRONIZATION type is checked, and it forbids just the I1 and P ports.
            // All voltage ports and the other measurements are accepted.
            if (synchroscopeController.GetSynchroscopeType() == LVEmsSynchroscope.FunctionType.SYNCHRONIZATION)
            {
                if (meteringInput[(int)LVEmsMetering.PortIndex.I1])
                    ret = LVEmsGlobal.ErrorType.Synchroscope_ValidateMeteringInput_1;

                // P is checked after I1, so with both enabled the method returns _2.
                if (meteringInput[(int)LVEmsMetering.PortIndex.P])
                    ret = LVEmsGlobal.ErrorType.Synchroscope_ValidateMeteringInput_2;
            }
            // Any other synchroscope type returns NoError.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the Home-Energy configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForHomeEnergy()
        {
            // The result starts at NoError. Because the DC block, the common checks and the AC
            // block run in that order, a later block overrides an earlier one.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] meteringInput = new bool[(int)LVEmsMetering.PortIndex.Count];

            meteringInput = meteringController.GetInputEnabled();
            // The DC type forbids V3, V4 and I2. These are checked first, so any of I1, P or Q
            // enabled afterwards replaces their code.
            if (homeEnergyController.GetHomeEnergyType() == LVEmsHomeEnergy.FunctionType.DC)
            {
                // V3 is forbidden only for DC; the AC block below does not check it.
                if (meteringInput[(int)LVEmsMetering.PortIndex.V3])
                    ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_11;
                if (meteringInput[(int)LVEmsMetering.PortIndex.V4])
                    ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_16;
                if (meteringInput[(int)LVEmsMetering.PortIndex.I2])
                    ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_17;
            }
            // I1, P and Q sit outside any type test, so they are rejected for every home-energy
            // type. For example, with DC selected and both V3 and Q enabled, the method returns
            // _14.
            if (meteringInput[(int)LVEmsMetering.PortIndex.I1])
                ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_12;
            if (meteringInput[(int)LVEmsMetering.PortIndex.P])
                ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_13;
            if (meteringInput[(int)LVEmsMetering.PortIndex.Q])
                ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_14;
            // The AC type forbids V4 and I2 with the same codes as DC, but this block runs after
            // the common checks. With P and I2 both enabled, AC returns _17 while DC returns _13.
            if (homeEnergyController.GetHomeEnergyType() == LVEmsHomeEnergy.FunctionType.AC)
            {
                if (meteringInput[(int)LVEmsMetering.PortIndex.V4])
                    ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_16;
                if (meteringInput[(int)LVEmsMetering.PortIndex.I2])
                    ret = LVEmsGlobal.ErrorType.HomeEnergy_ValidateMeteringInput_17;
            }

            // For a type that is neither DC nor AC, only the I1, P and Q checks can produce an
            // error.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the DFIG configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateMeteringInputForDfig()
        {
            // Starts at NoError; each forbidden port found below overwrites it.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            bool[] meteringInput = new bool[(int)LVEmsMetering.PortIndex.Count];

            meteringInput = meteringController.GetInputEnabled();
            // SingleLoad and DualLoad apply the same six checks with the same codes. Any other
            // DFIG type returns NoError.
            if (dfigController.GetDfigType() == LVEmsDfig.FunctionType.SingleLoad)
            {
                // F1, F2 and Sr map to _31, _32 and _33. Stator current, power and reactive power
                // map to _27, _26 and _28.
                if (meteringInput[(int)LVEmsMetering.PortIndex.F1])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_31;

                if (meteringInput[(int)LVEmsMetering.PortIndex.F2])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_32;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Sr])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_33;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Stator_I])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_27;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Stator_P])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_26;

                // Stator_Q is checked last, so it wins whenever it is enabled together with any
                // other forbidden port.
                if (meteringInput[(int)LVEmsMetering.PortIndex.Stator_Q])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_28;

            }
            else if (dfigController.GetDfigType() == LVEmsDfig.FunctionType.DualLoad)
            {
                // The DualLoad branch repeats the SingleLoad checks in the same order, so the two
                // loads cannot be told apart by the returned code.
                if (meteringInput[(int)LVEmsMetering.PortIndex.F1])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_31;

                if (meteringInput[(int)LVEmsMetering.PortIndex.F2])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_32;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Sr])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_33;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Stator_I])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_27;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Stator_P])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_26;

                if (meteringInput[(int)LVEmsMetering.PortIndex.Stator_Q])
                    ret = LVEmsGlobal.ErrorType.DFIG_ValidateMeteringInput_28;
                
            }
            // NoError means no forbidden port was enabled, or the type is neither SingleLoad nor
            // DualLoad.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the Chopper configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForChopper()
        {
            // The result starts at NoError, and every matching channel check below replaces it.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeChInput = new int[(int)LVEmsScope.ChannelEnum.Count];

            // GetScopeChInput gives one selector value per scope channel, compared here with
            // IndexChEnum values cast to int. Every loop runs over ChannelEnum.Count entries, so
            // the array must be at least that long.
            scopeChInput = scopeController.GetScopeChInput();
            // PhaseShifted and VoltageFred share the timer and feedback checks. The Rl type is
            // handled separately further down.
            if (chopperController.GetChopperType() == LVEmsChopper.FunctionType.PhaseShifted || chopperController.GetChopperType() == LVEmsChopper.FunctionType.VoltageFred)
            {
                // The Timer signal is rejected only when the reference input is the timer on Port1
                // or Port3; with any other reference input a Timer channel is accepted.
                if (chopperController.GetChopperRefInput() == LVEmsChopper.ReferenceInputEnum.Timer_Port1 || chopperController.GetChopperRefInput() == LVEmsChopper.ReferenceInputEnum.Timer_Port3)
                {
                    // The loop has no early exit, so any channel showing Timer yields _5 unless a
                    // feedback check below matches afterwards.
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer)
                        ret = LVEmsGlobal.ErrorType.Chopper_ValidateScopeInput_5;
                }

                // The feedback checks run after the timer check, so a feedback conflict outranks
                // _5. A feedback value with no case leaves ret unchanged.
                switch (chopperController.GetChopperFeedback())
                {
                    // With Vdc1 feedback, a channel showing IdcMain or M3i gives _1.
                    case LVEmsChopper.FeedbackEnum.Vdc1:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                            ret = LVEmsGlobal.ErrorType.Chopper_ValidateScopeInput_1;
                        break;
                    // With Vdc2 feedback the forbidden pair is Idc or M3i, so M3i is rejected
                    // under both DC feedbacks.
                    case LVEmsChopper.FeedbackEnum.Vdc2:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                            ret = LVEmsGlobal.ErrorType.Chopper_ValidateScopeInput_2;
                        break;
                    // Vac feedback forbids only the TrqPos signal.
                    case LVEmsChopper.FeedbackEnum.Vac:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.TrqPos)
                            ret = LVEmsGlobal.ErrorType.Chopper_ValidateScopeInput_3;
                        break;
                    // Battery rejects the union of the Vdc1 and Vdc2 signals: IdcMain, Idc and
                    // M3i.
                    case LVEmsChopper.FeedbackEnum.Battery:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || 
                            scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || 
                            scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                            ret = LVEmsGlobal.ErrorType.Chopper_ValidateScopeInput_4;
                        break;
                }
            }

            // The Rl check is separate from the block above. Since the chopper type cannot be both
            // Rl and one of the other two, at most one of the blocks runs. Rl rejects IdcMain and
            // M3i with _12.
            if (chopperController.GetChopperType() == LVEmsChopper.FunctionType.Rl)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Chopper_ValidateScopeInput_12;
            }

            // Any other chopper type returns NoError.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the PMSM configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForPmsm()
        {
            // Same overwrite rule: the last check that matches in source order decides the
            // returned code.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeChInput = new int[(int)LVEmsScope.ChannelEnum.Count];
            // The external trigger source is read once, before branching. The Generic and
            // PtiAlternator branches compare it against Vdc_diff.
            int trigSourceExt = scopeController.GetTrigSourceExt();

            // Channel selectors are compared with IndexChEnum values; the loops assume at least
            // ChannelEnum.Count entries.
            scopeChInput = scopeController.GetScopeChInput();
            // The alternator checks only Timer, TrqPos and M2mec. M2mec is checked last, so it is
            // reported when more than one is shown.
            if (pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.Alternator)
            { 
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_10;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.TrqPos)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_11;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M2mec)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_12;
            }
            else if (pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.Generic)
            {
                // In Generic mode with Voltage control, no channel is checked and only a Vdc_diff
                // external trigger is rejected. Every other control mode runs the full list below.
                if (pmsmController.GetPmsmControlMode() == LVEmsPmsm.ControlModeEnum.Voltage)
                {
                    if (trigSourceExt == (int)LVEmsScope.IndexChExtEnum.Vdc_diff)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_15;
                }
                else
                {
                    // Timer, TrqPos and M2mec are checked first, in the same order as for the
                    // alternator, so the DC-current checks that follow override them.
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_10;
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.TrqPos)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_11;
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M2mec)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_12;

                    // M3i appears in both the _1 pair and the _6 pair. A channel showing only M3i
                    // therefore ends as _6, because the _6 loop runs later.
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_1;
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_6;
                    // I2 or Idc2 on any channel gives _8, which replaces the earlier current
                    // codes.
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_8;
                    // The trigger check follows the channel loops, so a Vdc_diff external trigger
                    // outranks every channel code except _14.
                    if (trigSourceExt == (int)LVEmsScope.IndexChExtEnum.Vdc_diff)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_15;
                    // Timer2 is forbidden only when a command input other than None is set. This
                    // check is last, so _14 wins over all other codes in this branch.
                    if (pmsmController.GetPmsmCommandInput() != LVEmsPmsm.CommandInputEnum.None)
                    {
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer2)
                            ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_14;
                    }
                }
            }
            else if (pmsmController.GetPmsmType() == LVEmsPmsm.FunctionType.PtiAlternator)
            {
                // PtiAlternator runs the same sequence as the Generic non-voltage branch. The only
                // difference is that its Timer2 rule depends on the MPP tracker rather than the
                // command input.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_10;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.TrqPos)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_11;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M2mec)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_12;

                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_1;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_6;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_8;
                // As in the Generic branch, a Vdc_diff external trigger overrides every channel
                // code found above.
                if (trigSourceExt == (int)LVEmsScope.IndexChExtEnum.Vdc_diff)
                    ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_15;

                // Timer2 is rejected only while the tracker is set to Track. Because this check
                // comes last, _14 outranks everything else here.
                if (pmsmController.GetPmsmMPPTracker() == LVEmsPmsm.MPPTrackerEnum.Track)
                {
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer2)
                        ret = LVEmsGlobal.ErrorType.Pmsm_ValidateScopeInput_14;
                }
            }
            // Any PMSM type other than Alternator, Generic or PtiAlternator returns NoError.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the Thyristor configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForThyristor()
        {
            // The result starts at NoError and is overwritten in order by the type block, then the
            // timer block, then the feedback block.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeChInput = new int[(int)LVEmsScope.ChannelEnum.Count];

            scopeChInput = scopeController.GetScopeChInput();
            // The first block chooses the DC-current rule by type.
            // SequentialControlledBridgeRectifier rejects Idc with _4,
            // SingleControlledBridgeRectifier rejects Idc and IdcMain, and every other type
            // rejects IdcMain with _2.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.SequentialControlledBridgeRectifier)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc)
                    ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_4;
            }
            else if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.SingleControlledBridgeRectifier)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc)
                    ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_4;
                // IdcMain is checked after Idc, so with both shown SingleControlledBridgeRectifier
                // returns _2.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain)
                    ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_2;
            }
            else
            {
                // The else branch catches every remaining type, including
                // ControlledBridgeRectifier, which also meets the feedback checks below.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain)
                    ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_2;
            }

            // For these six types, a Timer channel is rejected when the control input is the timer
            // on Port1 or Port3. SequentialControlledBridgeRectifier and
            // SingleControlledBridgeRectifier are not in the list, so they never reach this check.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.SingleSingleControlledRectifier ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.ControlledRectifier ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.SingleControlledRectifier ||
                thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.ControlledBridgeRectifier ||
				thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.NControlledBridgeRectifier||
				thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.NNControlledBridgeRectifier)
            {
                if (thyristorController.GetThyristorControlInput() == LVEmsThyristor.ControlInputEnum.Timer_Port1 ||
                    thyristorController.GetThyristorControlInput() == LVEmsThyristor.ControlInputEnum.Timer_Port3)
                {
                    // This runs after the first block, so a Timer conflict replaces an IdcMain _2
                    // found earlier.
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Timer)
                        ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_1;
                }
            }

            // Only ControlledBridgeRectifier adds feedback checks. They run last, so a feedback
            // conflict overrides both earlier blocks. A feedback value with no case leaves ret
            // unchanged.
            if (thyristorController.GetThyristorType() == LVEmsThyristor.FunctionType.ControlledBridgeRectifier)
            {
                switch (thyristorController.GetThyristorFeedback())
                {
                    // Vdc1 and Voltage reject the same signals, I1 and Idc2, with the same code.
                    case LVEmsThyristor.FeedbackEnum.Vdc1:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                            ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_3;
                        break;
                    // Vdc2 feedback rejects Idc, so for this type an Idc channel is reported as
                    // _4 only through this case.
                    case LVEmsThyristor.FeedbackEnum.Vdc2:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                            ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_4;
                        break;
                    // Vac feedback forbids only TrqPos and reports it as _5.
                    case LVEmsThyristor.FeedbackEnum.Vac:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.TrqPos)
                            ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_5;
                        break;
                    // BatteryVoltage rejects the union of the Vdc1 and Vdc2 signals: I1, Idc, Idc2 and
                    // M3i.
                    case LVEmsThyristor.FeedbackEnum.BatteryVoltage:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 ||
                            scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc ||
                            scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2 ||
                            scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                            ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_6;
                        break;
                    case LVEmsThyristor.FeedbackEnum.Voltage:
                        for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                        if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                            ret = LVEmsGlobal.ErrorType.Thyristor_ValidateScopeInput_3;
                        break;
                }
            }
            // The returned code is the last conflict found across the three blocks.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the SVC configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForSvc()
        {
            // Starts at NoError; each matching check below overwrites it.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeChInput = new int[(int)LVEmsScope.ChannelEnum.Count];

            scopeChInput = scopeController.GetScopeChInput();
            // Only the SVC function type is checked. Any other type returns NoError.
            if (svcController.GetSvcType() == LVEmsSvc.FunctionType.SVC)
            {
                // IdcMain is rejected in every SVC mode. It is checked before the mode-specific
                // rules, so a mode conflict replaces _3.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain)
                    ret = LVEmsGlobal.ErrorType.SVC_ValidateScopeInput_3;
                // In Vdc mode, an I1 channel gives _2.
                if (svcController.GetSvcModeSVC() == LVEmsSvc.CtrlModeSVC.Vdc)
                {
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1)
                        ret = LVEmsGlobal.ErrorType.SVC_ValidateScopeInput_2;
                }
                // Both mode tests compare the same mode value, so for a given mode at most one of
                // these blocks applies. In Stab_Iq mode, I2 gives _4 and Idc gives _5, and with
                // both shown the result is _5.
                if (svcController.GetSvcModeSVC() == LVEmsSvc.CtrlModeSVC.Stab_Iq)
                {
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2)
                        ret = LVEmsGlobal.ErrorType.SVC_ValidateScopeInput_4;
                    for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                    if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc)
                        ret = LVEmsGlobal.ErrorType.SVC_ValidateScopeInput_5;
                }
            }
            // The result is NoError for non-SVC types, or when no forbidden channel is shown.
            return ret;
        }

        /// <summary>
        /// Validate the input-matrix for the Generator configuration
        /// </summary>
        private LVEmsGlobal.ErrorType ValidateScopeInputForGenerator()
        {
            // The result starts at NoError, and each later matching loop replaces it.
            LVEmsGlobal.ErrorType ret = LVEmsGlobal.ErrorType.NoError;
            int[] scopeChInput = new int[(int)LVEmsScope.ChannelEnum.Count];

            scopeChInput = scopeController.GetScopeChInput();
            // MagneticPole and PermanentMagnetGenerator run five checks: V1 or Vdc gives _1, I1 or
            // Idc2 gives _2, IdcMain or M3i gives _3, I2 or Idc2 gives _4, and Idc or M3i gives
            // _5.
            if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.MagneticPole)
            {
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.V1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Vdc)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_1;
                // Idc2 belongs to both the _2 and _4 pairs, and M3i to both the _3 and _5 pairs. A
                // lone Idc2 channel ends as _4, a lone M3i channel ends as _5, and Idc2 together
                // with M3i also gives _5.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_2;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_3;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_4;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_5;
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.Variable)
            {
                // Variable runs the same checks minus the V1/Vdc one, so voltage channels are
                // accepted for this type.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_2;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_3;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_4;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_5;
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.Droop)
            {
                // Droop applies exactly the Variable rules, with the same codes and in the same
                // order.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_2;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_3;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_4;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_5;
            }
            else if (generatorController.GetGeneratorCtrlType() == LVEmsGeneratorCtrl.FunctionType.PermanentMagnetGenerator)
            {
                // PermanentMagnetGenerator repeats the MagneticPole checks, including the V1/Vdc
                // rejection with _1.
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.V1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Vdc)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_1;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I1 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_2;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.IdcMain || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_3;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.I2 || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc2)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_4;
                for (int i = 0; i < (int)LVEmsScope.ChannelEnum.Count; i++)
                if (scopeChInput[i] == (int)LVEmsScope.IndexChEnum.Idc || scopeChInput[i] == (int)LVEmsScope.IndexChEnum.M3i)
                    ret = LVEmsGlobal.ErrorType.Generator_ValidateScopeInput_5;
            }
            // Any generator control type not listed above returns NoError.
            return ret;
        }
		#endregion
    }
}
