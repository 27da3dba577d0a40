/*
 * Shakes the attached transform by random rotations, then eases it back to rest.
 */
using UnityEngine;
using Metal.Time;

namespace Metal.Player
{
    public class CameraShaker : MonoBehaviour
    {
        /// <summary>
        /// シェイクの強さ
        /// </summary>
        protected float shakePower;

        /// <summary>
        /// シェイクの時間
        /// </summary>
        protected Timer shakeTimer;

        /// <summary>
        /// A zero-length timer starts the shaker in the stopped, settling state.
        /// </summary>
        protected void Start()
        {
            shakePower = 0;
            shakeTimer = new Timer(0);
        }

        protected void Update()
        {
            shakeTimer.CountDown();
            if (shakeTimer.IsStop)
            {
                // Keeps 90% of the current rotation each frame, so the tilt decays toward identity
                // without snapping.
                transform.rotation = Quaternion.Lerp(Quaternion.identity, transform.rotation, 0.9f);
            }
            else
            {
                // Lowers the power by 0.5 over the whole shake duration. With a 1-second shake and
                // 0.02-second frames, it drops by 0.01 per frame, from 0.5 to 0.
                shakePower -= 0.5f * (UnityEngine.Time.deltaTime / shakeTimer.SetSecond);
                // Random x and y tilt within plus or minus the current power, in degrees. z is
                // always 0.
                transform.rotation = Quaternion.Euler(Random.Range(-shakePower, shakePower), Random.Range(-shakePower, shakePower), 0);
            }
        }

        /// <summary>
        /// 画面を振動させる
        /// </summary>
        public void Shake(float time)
        {
            shakePower = 0.5f;
            shakeTimer = new Timer(time);
        }
    }
}
