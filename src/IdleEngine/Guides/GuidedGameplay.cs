using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IdleEngine.Guides
{
    /// <summary>
    /// A guide: an ordered list of steps run one after another. The index of the step reached is
    /// kept in PlayerPrefs (saved after every step), so a guide resumes where it was left and a
    /// finished guide (index past the last step) stays finished.
    /// </summary>
    public abstract class GuidedGameplay<T> : Singleton<T> where T : MonoBehaviour
    {
        protected List<GuideStep> _steps = new List<GuideStep>();
        protected int _currentStepIndex;

        private bool _running;
        private Coroutine _runner;
        private GuideStep _activeStep;

        protected override void Awake()
        {
            base.Awake();
            LoadCurrentStep();
        }

        protected void AddSteps(List<GuideStep> steps)
        {
            _steps.AddRange(steps);
        }

        public abstract bool CanGuideStart();

        /// <summary>
        /// Runs the steps from the saved one; false when the guide is running or finished.
        /// </summary>
        public virtual bool GuideStart()
        {
            if (_running || HasGuideFinished())
            {
                return false;
            }
            _running = true;
            _runner = StartCoroutine(RunSteps());
            return true;
        }

        private IEnumerator RunSteps()
        {
            while (_currentStepIndex < _steps.Count)
            {
                _activeStep = _steps[_currentStepIndex];
                LogCurrentStep();
                yield return _activeStep.Run();
                _activeStep.Clear();
                _currentStepIndex++;
                SaveCurrentStep();
            }
            _activeStep = null;
            _running = false;
            _runner = null;
            CheckIfFinished();
        }

        /// <summary>
        /// True once every step is done; the guides release the shared guide slot when it is.
        /// </summary>
        public virtual bool CheckIfFinished()
        {
            return HasGuideFinished();
        }

        /// <summary>
        /// Marks the guide done without running (the rest of) its steps.
        /// </summary>
        public void GuideFinish()
        {
            bool wasRunning = _running;
            Stop();
            _currentStepIndex = _steps.Count;
            SaveCurrentStep();
            if (wasRunning)
            {
                CheckIfFinished();
            }
        }

        public bool HasGuideStarted()
        {
            return _running || _currentStepIndex > 0;
        }

        public bool HasGuideFinished()
        {
            return _currentStepIndex >= _steps.Count;
        }

        public virtual void LogCurrentStep()
        {
            Debug.Log(GetType().Name + " step " + (_currentStepIndex + 1) + "/" + _steps.Count + ": " + _steps[_currentStepIndex].GetType().Name);
        }

        public virtual void LoadCurrentStep()
        {
            _currentStepIndex = PlayerPrefs.GetInt(GetType().Name + "Step");
        }

        public virtual void SaveCurrentStep()
        {
            PlayerPrefs.SetInt(GetType().Name + "Step", _currentStepIndex);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Back to the first step with no steps loaded; the guides load fresh steps after this.
        /// </summary>
        public virtual void Reset()
        {
            Stop();
            _steps.Clear();
            _currentStepIndex = 0;
            SaveCurrentStep();
        }

        private void Stop()
        {
            if (_runner != null)
            {
                StopCoroutine(_runner);
                _runner = null;
            }
            if (_activeStep != null)
            {
                _activeStep.Clear();
                _activeStep = null;
            }
            _running = false;
        }
    }
}
