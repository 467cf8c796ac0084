/*
 * Reports whether the phasor and harmonic analyzer settings clash with inputs that other
 * configured functions use: PWM rectifier, STATCOM, synchroscope, home energy, DFIG, chopper,
 * PMSM, thyristor, SVC and generator. Each private method reads one function's type from its
 * controller field. Only for the types it handles, it tests the phasor controller's per-input
 * On/Off states and reference index, or the harmonic controller's single input number, against
 * fixed values and returns one ErrorType. The methods keep no state of their own and need no call
 * order among themselves. Every getter is called afresh for each test.
 */
namespace RaltaLia.GarmeTec.Acq {
    public partial class LVEmsDaiController : System.MarshalByRefObject, RaltaLia.GarmeTec.LVEmsCommon.IEmsDaiController, RaltaLia.Acq.IController, RaltaLia.Acq.IBufferController {
        /// <summary>
        /// Each of the eight phasor tests fires when its input is On or when the single reference
        /// index selects it. Inputs 4 to 7 pair with references 1, 3, 5 and 7 (P1 to P4), and
        /// inputs 0 to 3 pair with references 0, 2, 4 and 6 (PP1 to PP4). The tests run P1 to P4
        /// and then PP1 to PP4, and each match overwrites result, so any PP code beats any P code
        /// and PP4 beats all. Example: input 4 On and input 3 On sets P1 and then PP4, so PP4 comes
        /// back.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidatePhasorInputForPwmRectifier() {
            // Only one code comes back even when several inputs clash; the other clashes are not
            // reported.
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            // InductivePWMRectifier and CapacitivePWMRectifier run the same checks. A change to one branch must be
            // copied to the other, or the two modes will report different clashes for the same
            // setup.
            if (this.pwmRectifierController.GetPwmRectifierType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPwmRectifier.FunctionType.InductivePWMRectifier) {
                // The reference index is one value, so it can match at most one of the eight
                // tests. Several tests fire together only when several inputs are On, or when an
                // On input and the reference both match.
                if (this.phasorController.GetPhasorInput(4) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 1) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P1;
                }
                // Example: reference 3 alone gives P2, and it also replaces a P1 set above by
                // input 4 being On.
                if (this.phasorController.GetPhasorInput(5) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P2;
                }
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P3;
                }
                // P4 is the last P test, so it beats P1 to P3 but loses to any PP match below.
                if (this.phasorController.GetPhasorInput(7) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P4;
                }
                // Example: reference 1 alone yields P1, but reference 1 with input 0 On ends as
                // PP1, because this later test overwrites it.
                if (this.phasorController.GetPhasorInput(0) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 0) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP1;
                }
                if (this.phasorController.GetPhasorInput(1) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 2) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP2;
                }
                if (this.phasorController.GetPhasorInput(2) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP3;
                }
                // This is the last test in the branch, so when it matches PP4 is returned whatever
                // else matched.
                if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP4;
                }
            } else if (this.pwmRectifierController.GetPwmRectifierType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPwmRectifier.FunctionType.CapacitivePWMRectifier) {
                // The pairing and order match the inductive branch, so precedence works the same
                // way: reference 7 with input 1 On sets P4 and then PP2, and PP2 is returned.
                if (this.phasorController.GetPhasorInput(4) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 1) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P1;
                }
                if (this.phasorController.GetPhasorInput(5) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P2;
                }
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P3;
                }
                if (this.phasorController.GetPhasorInput(7) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_P4;
                }
                if (this.phasorController.GetPhasorInput(0) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 0) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP1;
                }
                if (this.phasorController.GetPhasorInput(1) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 2) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP2;
                }
                if (this.phasorController.GetPhasorInput(2) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP3;
                }
                if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PWM_RECT_ERR_PP4;
                }
            }
            // NoError only comes back when the rectifier type matches neither branch or no check
            // matched.
            return result;
        }
        /// <summary>
        /// Uses the same input and reference pairing as the PWM rectifier check, with the STAT_COM
        /// codes. It only checks the STATCOM type; any other type returns NoError.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidatePhasorInputForStatCom() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            // A later matching test overwrites an earlier one here too, so STAT_COM_ERR_PP4 wins
            // over every other code. Example: reference 5 alone gives STAT_COM_ERR_P3, and adding
            // input 2 On moves the result to STAT_COM_ERR_PP3.
            if (this.statComController.GetStatComType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsStatCom.FunctionType.STATCOM) {
                if (this.phasorController.GetPhasorInput(4) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 1) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_P1;
                }
                if (this.phasorController.GetPhasorInput(5) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_P2;
                }
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_P3;
                }
                if (this.phasorController.GetPhasorInput(7) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_P4;
                }
                if (this.phasorController.GetPhasorInput(0) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 0) {
                    // From here on the PP tests override any P result set above.
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_PP1;
                }
                if (this.phasorController.GetPhasorInput(1) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 2) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_PP2;
                }
                if (this.phasorController.GetPhasorInput(2) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_PP3;
                }
                if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.STAT_COM_ERR_PP4;
                }
            }
            return result;
        }
        /// <summary>
        /// Only the SYNCHRONIZATION type is tested, and only the pairs input 2 / reference 4 and
        /// input 3 / reference 6. Other types, and the other six inputs, never produce a code here.
        /// If both inputs are On, the later SYNC_ERR_PP4 overwrites SYNC_ERR_PP3.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidatePhasorInputForSynchroscope() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.synchroscopeController.GetSynchroscopeType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsSynchroscope.FunctionType.SYNCHRONIZATION) {
                if (this.phasorController.GetPhasorInput(2) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.SYNC_ERR_PP3;
                }
                if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.SYNC_ERR_PP4;
                }
            }
            return result;
        }
        /// <summary>
        /// The type-specific tests come first, and three tests with no type condition follow. So
        /// FREQ, PP3 and PP4 are checked for every home energy type, including types that are
        /// neither DC nor AC, and they can overwrite any P code. Example: type AC, reference 2 and
        /// no input On. AC has no test for reference 2, and the closing tests look only at
        /// references 7, 4 and 6, so the result is NoError.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidatePhasorInputForHomeEnergy() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.homeEnergyController.GetHomeEnergyType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsHomeEnergy.FunctionType.DC) {
                // DC also claims input 1 / reference 2. That is the only place where
                // a P2 code comes from a line-to-line input index.
                if (this.phasorController.GetPhasorInput(1) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 2) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_P2;
                }
                // The pairing is the shared one (input 5 with reference 3, input 6 with reference
                // 5), but the codes are P3 and P4, where the rectifier check gives P2 and P3 for
                // the same inputs.
                if (this.phasorController.GetPhasorInput(5) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_P3;
                }
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_P4;
                }
            }
            // This is a separate if, not an else-if. It can only match when the type is not
            // DC, so the two blocks never both set a result.
            if (this.homeEnergyController.GetHomeEnergyType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsHomeEnergy.FunctionType.AC) {
                // These are the same two tests and codes as in the DC block; only the input 1 test
                // is DC-only.
                if (this.phasorController.GetPhasorInput(5) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_P3;
                }
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_P4;
                }
            }
            // Input 7 / reference 7 maps to a FREQ code here rather than a numbered P code.
            if (this.phasorController.GetPhasorInput(7) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 7) {
                result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_FREQ;
            }
            // This runs after FREQ, so with inputs 7 and 2 both On the result is PP3.
            if (this.phasorController.GetPhasorInput(2) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 4) {
                result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_PP3;
            }
            // PP4 is the final test, so it overrides every other home energy code, including FREQ
            // and the type-specific P codes.
            if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.HOMEENERGY_ERR_PP4;
            }
            return result;
        }
        /// <summary>
        /// DFIG_DCBUS and DFIG_PWMRECT run identical tests, and any other type returns NoError.
        /// Three pairs are tested: input 6 / reference 5 gives DFIG_ERR_P4, input 7 / reference 7
        /// gives DFIG_ERR_PP3, and input 3 / reference 6 gives DFIG_ERR_PP4. The last match wins.
        /// Example: input 6 On with reference 7 sets P4 and then PP3, so PP3 is returned.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidatePhasorInputForDfig() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.dfigController.GetDfigType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsDfig.FunctionType.DFIG_DCBUS) {
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.DFIG_ERR_P4;
                }
                if (this.phasorController.GetPhasorInput(7) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.DFIG_ERR_PP3;
                }
                if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.DFIG_ERR_PP4;
                }
            } else if (this.dfigController.GetDfigType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsDfig.FunctionType.DFIG_PWMRECT) {
                if (this.phasorController.GetPhasorInput(6) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 5) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.DFIG_ERR_P4;
                }
                if (this.phasorController.GetPhasorInput(7) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.DFIG_ERR_PP3;
                }
                if (this.phasorController.GetPhasorInput(3) == OnOffEnumFullText.On || this.phasorController.GetPhasorRef() == 6) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.DFIG_ERR_PP4;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the clash between the harmonic analyzer input number and the chopper. Only the
        /// PhaseShifted and VoltageFred types are checked; any other type returns NoError.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidateHarmonicInputForChopper() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            // PhaseShifted and VoltageFred get exactly the same tests below.
            if (this.chopperController.GetChopperType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.FunctionType.PhaseShifted || this.chopperController.GetChopperType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.FunctionType.VoltageFred) {
                // Input 9 clashes only when the reference input is FREQ_100 or POT; any other
                // reference input leaves input 9 free.
                if (this.chopperController.GetChopperRefInput() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.ReferenceInputEnum.FREQ_100 || this.chopperController.GetChopperRefInput() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.ReferenceInputEnum.POT) {
                    // The harmonic input is a single number, and the tests in this method compare
                    // it with 9, 4, 8 and 10. So at most one test matches, and the order of the
                    // checks does not change the result. Example: PhaseShifted with a POT
                    // reference, Vdc2 feedback and harmonic input 8 gives CHOPPER_ERR_HAR2. With
                    // input 9 instead, it gives CHOPPER_BUCKBOOST_ERR_H1.
                    if (this.harmonicController.GetHarmonicInput() == 9) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.CHOPPER_BUCKBOOST_ERR_H1;
                    }
                }
                // Each feedback source takes one harmonic input. Battery clashes with both 4 and 8, the
                // same inputs that Vdc1 and Vdc2 use. Feedback values not listed here add no error.
                switch (this.chopperController.GetChopperFeedback()) {
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.FeedbackEnum.Vdc1:
                    if (this.harmonicController.GetHarmonicInput() == 4) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.CHOPPER_ERR_HAR1;
                    }
                    break;
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.FeedbackEnum.Vdc2:
                    if (this.harmonicController.GetHarmonicInput() == 8) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.CHOPPER_ERR_HAR2;
                    }
                    break;
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.FeedbackEnum.Vac:
                    if (this.harmonicController.GetHarmonicInput() == 10) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.CHOPPER_ERR_HAR3;
                    }
                    break;
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsChopper.FeedbackEnum.Battery:
                    if (this.harmonicController.GetHarmonicInput() == 4 || this.harmonicController.GetHarmonicInput() == 8) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.CHOPPER_ERR_HAR4;
                    }
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Within each type branch the harmonic input is compared against distinct values, so at
        /// most one test matches per call and order does not matter. Alternator tests inputs 9, 10
        /// and 11 with the DTC codes. Generic is tested only in PmsmRI control mode; any other
        /// control mode, or any other type, returns NoError. PtiAlternator tests the same seven
        /// inputs as Generic in PmsmRI, but it gates input 12 on the MPP tracker rather than the
        /// command input.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidateHarmonicInputForPmsm() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.pmsmController.GetPmsmType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPmsm.FunctionType.Alternator) {
                if (this.harmonicController.GetHarmonicInput() == 9) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H1;
                }
                if (this.harmonicController.GetHarmonicInput() == 10) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H2;
                }
                if (this.harmonicController.GetHarmonicInput() == 11) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H3;
                }
            } else if (this.pmsmController.GetPmsmType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPmsm.FunctionType.Generic) {
                // PmsmRI reuses the DTC codes for inputs 9 to 11 and adds the AFOC codes for
                // inputs 7, 8 and 4.
                if (this.pmsmController.GetPmsmControlMode() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPmsm.ControlModeEnum.PmsmRI) {
                    if (this.harmonicController.GetHarmonicInput() == 9) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H1;
                    }
                    if (this.harmonicController.GetHarmonicInput() == 10) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H2;
                    }
                    if (this.harmonicController.GetHarmonicInput() == 11) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H3;
                    }
                    if (this.harmonicController.GetHarmonicInput() == 7) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H4;
                    }
                    if (this.harmonicController.GetHarmonicInput() == 8) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H5;
                    }
                    if (this.harmonicController.GetHarmonicInput() == 4) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H6;
                    }
                    // Input 12 is in use only when the command input is not None.
                    if (this.pmsmController.GetPmsmCommandInput() != RaltaLia.GarmeTec.LVEmsCommon.LVEmsPmsm.CommandInputEnum.None && this.harmonicController.GetHarmonicInput() == 12) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H7;
                    }
                }
            } else if (this.pmsmController.GetPmsmType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPmsm.FunctionType.PtiAlternator) {
                if (this.harmonicController.GetHarmonicInput() == 9) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H1;
                }
                if (this.harmonicController.GetHarmonicInput() == 10) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H2;
                }
                if (this.harmonicController.GetHarmonicInput() == 11) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_DTC_DRIVE_ERR_H3;
                }
                if (this.harmonicController.GetHarmonicInput() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H4;
                }
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H5;
                }
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H6;
                }
                // Input 12 counts only when the MPP tracker is Track. Example: harmonic input 12
                // with tracker Track gives PMSM_AFOC_DRIVE_ERR_H7; with any other tracker value
                // the result is NoError.
                if (this.pmsmController.GetPmsmMPPTracker() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsPmsm.MPPTrackerEnum.Track && this.harmonicController.GetHarmonicInput() == 12) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.PMSM_AFOC_DRIVE_ERR_H7;
                }
            }
            return result;
        }
        /// <summary>
        /// Three independent stages run in order, and each can set the result. The first is a type
        /// split for inputs 8 and 4, the second an input 9 test on six types, and the third a
        /// feedback test for PARALLEL_W. For any one type the compared values are distinct, so one
        /// call matches at most one test. Example: PARALLEL_W with POT control and Vac feedback
        /// gives THYR_ERR_HAR12 for input 4, THYR_ERR_HAR13 for input 9 and THYR_ERR_HAR23 for
        /// input 10.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidateHarmonicInputForThyristor() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.THREE_PHASE_AC_AC) {
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR22;
                }
            } else if (this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.SINGLE_PHASE_AC_AC) {
                // SINGLE_PHASE_AC_AC adds the input 4 test to the input 8 test used by
                // THREE_PHASE_AC_AC.
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR22;
                }
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR12;
                }
            } else if (this.harmonicController.GetHarmonicInput() == 4) {
                result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR12;
            }
            // These six types share the input 9 test, and it applies only when the control input
            // is FREQ_100 or POT; any other control input leaves input 9 free.
            if (this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.DOUBLE_W || this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.MULT_STAGE_W || this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.SERIES_W || this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.PARALLEL_W || this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.THREE_PHASE_BRIDGE || this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.SINGLE_PHASE_BRIDGE) {
                if (this.thyristorController.GetThyristorControlInput() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.ControlInputEnum.FREQ_100 || this.thyristorController.GetThyristorControlInput() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.ControlInputEnum.POT) {
                    if (this.harmonicController.GetHarmonicInput() == 9) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR13;
                    }
                }
            }
            // Only PARALLEL_W looks at the feedback source. Vdc1 and Voltage both claim input 3,
            // and BatteryVoltage claims inputs 3 and 8.
            if (this.thyristorController.GetThyristorType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FunctionType.PARALLEL_W) {
                switch (this.thyristorController.GetThyristorFeedback()) {
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FeedbackEnum.Vdc1:
                    if (this.harmonicController.GetHarmonicInput() == 3) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR21;
                    }
                    break;
                // Vdc2 reuses THYR_ERR_HAR22, the same code the AC_AC types give for input 8.
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FeedbackEnum.Vdc2:
                    if (this.harmonicController.GetHarmonicInput() == 8) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR22;
                    }
                    break;
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FeedbackEnum.Vac:
                    if (this.harmonicController.GetHarmonicInput() == 10) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR23;
                    }
                    break;
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FeedbackEnum.BatteryVoltage:
                    if (this.harmonicController.GetHarmonicInput() == 3 || this.harmonicController.GetHarmonicInput() == 8) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR24;
                    }
                    break;
                case RaltaLia.GarmeTec.LVEmsCommon.LVEmsThyristor.FeedbackEnum.Voltage:
                    if (this.harmonicController.GetHarmonicInput() == 3) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.THYR_ERR_HAR21;
                    }
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Only SVC_STATCOM is tested. Input 4 clashes in every control mode, input 3 only in
        /// STATCOM mode, and inputs 7 and 8 only in SVC mode. The compared values are distinct, so
        /// one call matches at most one test. Example: SVC mode with harmonic input 3 returns
        /// NoError, while STATCOM mode with input 3 returns SVC_ERR_H2.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidateHarmonicInputForSvc() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.svcController.GetSvcType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsSvc.FunctionType.SVC_STATCOM) {
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.SVC_ERR_H1;
                }
                if (this.svcController.GetSvcModeSVC() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsSvc.CtrlModeSVC.STATCOM && this.harmonicController.GetHarmonicInput() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.SVC_ERR_H2;
                }
                if (this.svcController.GetSvcModeSVC() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsSvc.CtrlModeSVC.SVC) {
                    if (this.harmonicController.GetHarmonicInput() == 7) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.SVC_ERR_H3;
                    }
                    if (this.harmonicController.GetHarmonicInput() == 8) {
                        result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.SVC_ERR_H4;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// MagneticPole and PermanentMagnetGenerator test inputs 7, 8, 2, 3 and 4. Variable and
        /// Droop test the same set without input 2, so they never return GENERATOR_GOVERDOR_ERR_H3.
        /// Each code is tied to the same input number in every branch (7 gives H1, 8 H2, 2 H3, 3
        /// H4, 4 H5), so the type only decides whether a test runs. Example: Droop with harmonic
        /// input 2 returns NoError, while MagneticPole with input 2 returns H3. Any other type
        /// returns NoError.
        /// </summary>
        private RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType ValidateHarmonicInputForGenerator() {
            RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.NoError;
            if (this.generatorController.GetGeneratorCtrlType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsGeneratorCtrl.FunctionType.MagneticPole) {
                if (this.harmonicController.GetHarmonicInput() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H1;
                }
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H2;
                }
                if (this.harmonicController.GetHarmonicInput() == 2) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H3;
                }
                if (this.harmonicController.GetHarmonicInput() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H4;
                }
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H5;
                }
            } else if (this.generatorController.GetGeneratorCtrlType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsGeneratorCtrl.FunctionType.Variable) {
                if (this.harmonicController.GetHarmonicInput() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H1;
                }
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H2;
                }
                if (this.harmonicController.GetHarmonicInput() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H4;
                }
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H5;
                }
            } else if (this.generatorController.GetGeneratorCtrlType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsGeneratorCtrl.FunctionType.Droop) {
                if (this.harmonicController.GetHarmonicInput() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H1;
                }
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H2;
                }
                if (this.harmonicController.GetHarmonicInput() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H4;
                }
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H5;
                }
            } else if (this.generatorController.GetGeneratorCtrlType() == RaltaLia.GarmeTec.LVEmsCommon.LVEmsGeneratorCtrl.FunctionType.PermanentMagnetGenerator) {
                if (this.harmonicController.GetHarmonicInput() == 7) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H1;
                }
                if (this.harmonicController.GetHarmonicInput() == 8) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H2;
                }
                if (this.harmonicController.GetHarmonicInput() == 2) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H3;
                }
                if (this.harmonicController.GetHarmonicInput() == 3) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H4;
                }
                if (this.harmonicController.GetHarmonicInput() == 4) {
                    result = RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.ErrorType.GENERATOR_GOVERDOR_ERR_H5;
                }
            }
            return result;
        }
    }
}
