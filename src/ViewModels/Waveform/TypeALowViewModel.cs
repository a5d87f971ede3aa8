/*
 * Tunes generator wave-shape parameters until a measured Type A low-data-rate waveform matches a
 * reference capture. SetResult is first called with the reference (isExpected true), which also
 * restarts the tuning, and afterwards with each measurement. GetNewParameters is then called
 * repeatedly; each call compares measured against expected T1–T4 and overshoot and nudges the
 * shared WaveShapeParameters. The nudging runs as a five-step sequence held in _currentStep and
 * _nbLoop, and the tolerances widen after twenty calls. ClearResults resets this state and can
 * keep the reference values.
 */
using System;
using MPSDK.MPCom.Enumeration.ContactLess;
using MPSDK.Scope.MeasurementResult;
using MPSDK.SignalGeneration;
using MPSimulator.Views.Waveform;

namespace MPSimulator.ViewModels.Waveform
{
    public class TypeALowViewModel : WaveformResultViewModel
    {
        /// <summary>
        /// Indices of the tuning sequence: first all values together, then T1/T2, then
        /// T3/T4/overshoot, then those two groups once more.
        /// </summary>
        private const int FirstStep = 0;
        private const int SecondStep = 1;
        private const int ThirdStep = 2;
        private const int FourthStep = 3;
        private const int FifthStep = 4;

        /// <summary>
        /// Relaxed tolerances that apply once more than twenty calls have run. T1 always uses its
        /// own fixed tolerance, and the widening does not touch it.
        /// </summary>
        private const int ToleranceTiming = 140;
        private const int ToleranceTimingT1 = 74;
        private const double ToleranceModulation = 1;
        /// <summary>
        /// Current tolerances for T2–T4 and overshoot. They start at 70 and 0.5 when the parameters
        /// are first built.
        /// </summary>
        private int _currentToleranceTiming;
        private double _currentToleranceModulation;

        private int _t1Expected, _t2Expected, _t3Expected, _t4Expected;
        private double _overshootExpected;

        private int _t1Measured, _t2Measured, _t3Measured, _t4Measured;
        private double _overshootMeasured;

        /// <summary>
        /// The object returned by GetNewParameters. It is adjusted in place between calls, and null
        /// means it must be rebuilt from the expected values.
        /// </summary>
        private WaveShapeParameters _currentParameters;
        /// <summary>
        /// Counts GetNewParameters calls since the last reset, including the call that builds the
        /// parameters.
        /// </summary>
        private int _nbLoop;
        private int _currentStep;

        public TypeALowViewModel() : base(new TypeALowView())
        {
        }

        #region Properties of class
        #region Properties to display

        public int T1Expected
        {
            get { return _t1Expected; }
            set
            {
                _t1Expected = value;
                RaisePropertyChanged("T1Expected");
            }
        }

        public int T2Expected
        {
            get { return _t2Expected; }
            set
            {
                _t2Expected = value;
                RaisePropertyChanged("T2Expected");
            }
        }

        public int T3Expected
        {
            get { return _t3Expected; }
            set
            {
                _t3Expected = value;
                RaisePropertyChanged("T3Expected");
            }
        }

        public int T4Expected
        {
            get { return _t4Expected; }
            set
            {
                _t4Expected = value;
                RaisePropertyChanged("T4Expected");
            }
        }

        public double OvershootExpected
        {
            get { return _overshootExpected; }
            set
            {
                _overshootExpected = value;
                RaisePropertyChanged("OvershootExpected");
            }
        }

        public int T1Measured
        {
            get { return _t1Measured; }
            set
            {
                _t1Measured = value;
                RaisePropertyChanged("T1Measured");
            }
        }

        public int T2Measured
        {
            get { return _t2Measured; }
            set
            {
                _t2Measured = value;
                RaisePropertyChanged("T2Measured");
            }
        }

        public int T3Measured
        {
            get { return _t3Measured; }
            set
            {
                _t3Measured = value;
                RaisePropertyChanged("T3Measured");
            }
        }

        public int T4Measured
        {
            get { return _t4Measured; }
            set
            {
                _t4Measured = value;
                RaisePropertyChanged("T4Measured");
            }
        }

        public double OvershootMeasured
        {
            get { return _overshootMeasured; }
            set
            {
                _overshootMeasured = value;
                RaisePropertyChanged("OvershootMeasured");
            }
        }

        #endregion
        #endregion

        #region Methods
        public override void SetResult(PcdWaveformMeasurement waveform, bool isExpected)
        {
            // The as-cast gives null both for a null waveform and for a different measurement
            // type, so both cases raise the ArgumentException below.
            var typeALowWaveForm = waveform as PcdWaveformTypeALowDataRate;

            if (typeALowWaveForm == null)
            {
                throw new ArgumentException("Invalid waveform type captured (Type A low data rate expected)", "waveform");
            }

            if (isExpected)
            {
                T1Expected = typeALowWaveForm.T1;
                T2Expected = typeALowWaveForm.T2;
                T3Expected = typeALowWaveForm.T3;
                T4Expected = typeALowWaveForm.T4;
                OvershootExpected = typeALowWaveForm.Overshoot;

                // Reinit the solve algorithm
                _currentParameters = null;
                _nbLoop = 0;
                _currentStep = FirstStep;
            }
            else
            {
                // Measured values are only stored here; the adjustment based on them happens on
                // the next GetNewParameters call.
                T1Measured = typeALowWaveForm.T1;
                T2Measured = typeALowWaveForm.T2;
                T3Measured = typeALowWaveForm.T3;
                T4Measured = typeALowWaveForm.T4;
                OvershootMeasured = typeALowWaveForm.Overshoot;
            }
        }

        public override WaveShapeParameters GetNewParameters()
        {
            if (_currentParameters == null)
            {
                // The first call seeds the generator straight from the reference. Values are
                // scaled by 1E-9, and FallingTime uses the T1–T2 difference: T1Expected 2500 and
                // T2Expected 700 give PauseTime 2.5E-6 and FallingTime 1.8E-6.
                _currentParameters = new WaveShapeParameters
                {
                    PauseTime = T1Expected * 1E-9,
                    FallingTime = (T1Expected - T2Expected) * 1E-9,
                    RisingTime = T3Expected * 1E-9,
                    T4Time = T4Expected * 1E-9,
                    OverShootAfterRisingEdge = OvershootExpected,
                    ModulationIndex = 100
                };

                // Starts with the tight tolerances. This call compares nothing and leaves
                // SolutionFound as it was.
                _currentToleranceTiming = 70;
                _currentToleranceModulation = 0.5;
            }
            else
            {
                // Need some tolerance ? (to avoid infinite loop)
                if (_nbLoop > 20)
                {
                    // After more than twenty calls the T2–T4 and overshoot tolerances double, 70
                    // to 140 and 0.5 to 1, so IsSolutionGood and the adjusters accept larger
                    // deviations.
                    _currentToleranceTiming = ToleranceTiming;
                    _currentToleranceModulation = ToleranceModulation;
                }

                // This uses the current tolerances, as the adjusters do.
                SolutionFound = IsSolutionGood();

                if (!SolutionFound)
                {
                    // The step blocks are separate ifs. When one block advances _currentStep, the
                    // next step's block runs in the same call against the same measurement.
                    if (_currentStep == FirstStep)
                    {
                        ChangeT1();
                        ChangeT2();
                        ChangeT3();
                        ChangeT4();
                        ChangeOvershoot();
                        // Tracing the counter: the building call leaves _nbLoop at 1. The first
                        // step then adjusts everything on the calls where it is 1, 2 and 3, and
                        // moves on during the third of those.
                        if (_nbLoop == 3)
                        {
                            _currentStep = SecondStep;
                        }
                    }
                    if (_currentStep == SecondStep)
                    {
                        bool solutionFound = ChangeT1();
                        // The adjuster call sits before && so it always runs. Written the other
                        // way round, a false result from ChangeT1 would skip adjusting T2.
                        solutionFound = ChangeT2() && solutionFound;
                        if (solutionFound)
                        {
                            _currentStep = ThirdStep;
                        }
                    }
                    if (_currentStep == ThirdStep)
                    {
                        bool solutionFound = ChangeT3();
                        solutionFound = ChangeT4() && solutionFound;
                        solutionFound = ChangeOvershoot() && solutionFound;
                        if (solutionFound)
                        {
                            _currentStep = FourthStep;
                        }
                    }
                    if (_currentStep == FourthStep)
                    {
                        bool solutionFound = ChangeT1();
                        solutionFound = ChangeT2() && solutionFound;
                        if (solutionFound)
                        {
                            _currentStep = FifthStep;
                        }
                    }
                    if (_currentStep == FifthStep)
                    {
                        bool solutionFound = ChangeT3();
                        solutionFound = ChangeT4() && solutionFound;
                        solutionFound = ChangeOvershoot() && solutionFound;
                        if (solutionFound)
                        {
                            // Apart from IsSolutionGood, this is the only place the search is
                            // marked finished. It needs T3, T4 and overshoot all within tolerance
                            // at once.
                            SolutionFound = true;
                        }
                    }
                }
            }

            // Incremented on every call, including the first one and the one that finds a
            // solution.
            _nbLoop++;

            return _currentParameters;
        }

        /// <summary>
        /// All five deviations must be within tolerance. T1 is checked against the fixed 74, while
        /// the rest use the current, possibly widened, tolerances.
        /// </summary>
        private bool IsSolutionGood()
        {
            int deltaT1 = Math.Abs(T1Measured - T1Expected);
            int deltaT2 = Math.Abs(T2Measured - T2Expected);
            int deltaT3 = Math.Abs(T3Measured - T3Expected);
            int deltaT4 = Math.Abs(T4Measured - T4Expected);
            double deltaOvershoot = Math.Abs(OvershootMeasured - OvershootExpected);

            return (deltaT1 <= ToleranceTimingT1 &&
                    deltaT2 <= _currentToleranceTiming &&
                    deltaT3 <= _currentToleranceTiming &&
                    deltaT4 <= _currentToleranceTiming &&
                    deltaOvershoot <= _currentToleranceModulation);
        }

        /// <summary>
        /// Each adjuster either moves its parameter by the full measured deviation toward the
        /// reference and returns false, or leaves it untouched and returns true when within
        /// tolerance. Example: T1Measured 2600 and T1Expected 2500 give a deviation of 100, which
        /// is above 74, so PauseTime drops by 100E-9.
        /// </summary>
        private bool ChangeT1()
        {
            int deltaT1 = Math.Abs(T1Measured - T1Expected);
            if (deltaT1 > ToleranceTimingT1)
            {
                if (T1Measured > T1Expected)
                {
                    _currentParameters.PauseTime -= deltaT1 * 1E-9;
                }
                else
                {
                    _currentParameters.PauseTime += deltaT1 * 1E-9;
                }
                return false;
            }
            return true;
        }

        private bool ChangeT2()
        {
            int deltaT2 = Math.Abs(T2Measured - T2Expected);
            if (deltaT2 > _currentToleranceTiming)
            {
                // The sign is reversed compared with the other adjusters: a measured T2 above the
                // reference increases FallingTime.
                if (T2Measured > T2Expected)
                {
                    _currentParameters.FallingTime += deltaT2 * 1E-9;
                }
                else
                {
                    _currentParameters.FallingTime -= deltaT2 * 1E-9;
                }
                return false;
            }
            return true;
        }

        private bool ChangeT3()
        {
            int deltaT3 = Math.Abs(T3Measured - T3Expected);
            if (deltaT3 > _currentToleranceTiming)
            {
                if (T3Measured > T3Expected)
                {
                    _currentParameters.RisingTime -= deltaT3 * 1E-9;
                }
                else
                {
                    _currentParameters.RisingTime += deltaT3 * 1E-9;
                }
                return false;
            }
            return true;
        }

        private bool ChangeT4()
        {
            int deltaT4 = Math.Abs(T4Measured - T4Expected);
            if (deltaT4 > _currentToleranceTiming)
            {
                if (T4Measured > T4Expected)
                {
                    _currentParameters.T4Time -= deltaT4 * 1E-9;
                }
                else
                {
                    _currentParameters.T4Time += deltaT4 * 1E-9;
                }
                return false;
            }
            return true;
        }

        private bool ChangeOvershoot()
        {
            double deltaOvershoot = Math.Abs(OvershootMeasured - OvershootExpected);
            if (deltaOvershoot > _currentToleranceModulation)
            {
                if (OvershootMeasured > OvershootExpected)
                {
                    // Overshoot moves by the raw deviation, without the 1E-9 scaling used for the
                    // timings.
                    _currentParameters.OverShootAfterRisingEdge -= deltaOvershoot;
                }
                else
                {
                    _currentParameters.OverShootAfterRisingEdge += deltaOvershoot;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A fixed card type reported for this waveform kind, whatever the current state.
        /// </summary>
        public override EClCardType GetCardType()
        {
            return EClCardType.CLT_ISO14443_4A_ATQA;
        }

        public override EClDataRateRx GetDataRate()
        {
            return EClDataRateRx.DR_ASK_106;
        }

        public override void ClearResults(bool onlyGenerated)
        {
            // With onlyGenerated true the reference values survive, so a new tuning run can start
            // against the same expected waveform without another SetResult call.
            if (!onlyGenerated)
            {
                this.T1Expected = this.T2Expected = this.T3Expected = this.T4Expected = 0;
                this.OvershootExpected = 0;
            }

            // Clearing the parameters and counters makes the next GetNewParameters call rebuild
            // from the expected values, as after a fresh reference.
            _currentParameters = null;
            this.T1Measured = this.T2Measured = this.T3Measured = this.T4Measured = 0;
            this.OvershootMeasured = 0; 
            _nbLoop = 0;
            _currentStep = FirstStep;

            this.WaveformParameters = null;
        }
        #endregion
    }

}
