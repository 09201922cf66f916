// Stand-in for the Spine runtime's Unity components (Spine.Unity): skeleton assets and the components that play them each frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public interface ISkeletonComponent
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
        Skeleton Skeleton { get; }
    }

    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }

    // No skeleton file is read: the data is built by name (see SkeletonData). The JSON defaults to
    // an empty object, as loaders read its text.
    public class SkeletonDataAsset : ScriptableObject
    {
        private TextAsset _skeletonJSON;
        private SkeletonData _skeletonData;

        public TextAsset skeletonJSON
        {
            get { return _skeletonJSON ?? (_skeletonJSON = new TextAsset("{}")); }
            set { _skeletonJSON = value; }
        }

        /// <summary>
        /// The quiet flag is ignored here; Spine.Unity uses it to hold back error logs when the
        /// skeleton cannot be loaded.
        /// </summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            return _skeletonData ?? (_skeletonData = new SkeletonData(name));
        }

        // Takes the skeleton JSON already parsed (by a loader thread).
        public SkeletonData GetSkeletonData(bool quiet, Dictionary<string, object> json)
        {
            return GetSkeletonData(quiet);
        }
    }

    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public Skeleton skeleton;
        public bool valid;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public virtual void Awake()
        {
            // A clone made by Instantiate must build its own skeleton, not share the original's.
            ClearState();
            Initialize(false);
        }

        protected virtual void ClearState()
        {
            skeleton = null;
            valid = false;
        }

        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            ClearState();
            if (skeletonDataAsset == null)
            {
                return;
            }
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
            {
                skeleton.SetSkin(initialSkinName);
            }
            valid = true;
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, IAnimationStateComponent
    {
        private AnimationState state;
        private string _animationName;

        public bool loop;
        public float timeScale = 1f;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        // The name of the animation on track 0; setting it plays that animation there.
        public string AnimationName
        {
            get
            {
                TrackEntry entry = valid ? state.GetCurrent(0) : null;
                return entry == null ? _animationName : entry.Animation.Name;
            }
            set
            {
                _animationName = value;
                if (!valid)
                {
                    return;
                }
                if (string.IsNullOrEmpty(value))
                {
                    state.ClearTrack(0);
                }
                else
                {
                    state.SetAnimation(0, value, loop);
                }
            }
        }

        protected override void ClearState()
        {
            base.ClearState();
            state = null;
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite)
            {
                return;
            }
            base.Initialize(overwrite);
            if (!valid)
            {
                return;
            }
            state = new AnimationState(skeleton.Data);
            if (!string.IsNullOrEmpty(_animationName))
            {
                state.SetAnimation(0, _animationName, loop);
            }
        }

        /// <summary>
        /// Only the animation state advances here; Spine.Unity's SkeletonAnimation also applies the
        /// state to the skeleton and updates its world transform each frame.
        /// </summary>
        public virtual void Update()
        {
            if (valid)
            {
                state.Update(Time.deltaTime * timeScale);
            }
        }
    }

    public class SkeletonGraphic : MaskableGraphic, ISkeletonComponent, IAnimationStateComponent
    {
        private Skeleton skeleton;
        private AnimationState state;

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName = "default";
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public bool IsValid => skeleton != null;
        public SkeletonData SkeletonData => Skeleton?.Data;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            skeleton = null;
            state = null;
            Initialize(false);
        }

        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite)
            {
                return;
            }
            skeleton = null;
            state = null;
            if (skeletonDataAsset == null)
            {
                return;
            }
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
            {
                skeleton.SetSkin(initialSkinName);
            }
            state = new AnimationState(data);
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                state.SetAnimation(0, startingAnimation, startingLoop);
            }
        }

        /// <summary>
        /// As in SkeletonAnimation here, the state only advances and is never applied to the
        /// skeleton.
        /// </summary>
        public virtual void Update()
        {
            if (IsValid)
            {
                state.Update(Time.deltaTime * timeScale);
            }
        }
    }
}
