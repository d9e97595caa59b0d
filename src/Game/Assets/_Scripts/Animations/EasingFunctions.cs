/*
 * Maps a progress value k, normally running from 0 to 1, onto eleven eased curves, each with In,
 * Out and InOut variants. Create turns an EasingMethod value into a new instance of the matching
 * subclass, and callers pick one of its three methods by EasingType. Every InOut except those of
 * Linear, Sinusoidal and Bounce doubles k. Below 1 it follows a half-height In curve, and above 1
 * a half-height Out curve rising toward 1. Many methods change k in place inside an expression,
 * relying on C# evaluating operands left to right so that later uses see the updated k.
 */
using UnityEngine;

public class EasingFunctions
{
	//  Easing method.
	public enum EasingMethod {
        Linear,
		Quadratic,
        Cubic,
        Quartic,
        Quintic,
        Sinusoidal,
        Exponential,
        Circular,
        Elastic,
        Back,
        Bounce
    }
	// Sub-method under other methods of easing.
	public enum EasingType {
        In,
        Out,
        InOut
    }

	public abstract class EasingFunction {
        public abstract float In (float k);
        public abstract float Out (float k);
        public abstract float InOut(float k);
    }
    
    public class Linear: EasingFunction {
        public override float In (float k) { return k; }
        public override float Out (float k) { return k; }
        public override float InOut(float k) { return k; }
    }
    
    public class Quadratic : EasingFunction {
        public override float In (float k) { return k * k; }
        public override float Out (float k) { return k * (2f - k); }

        public override float InOut(float k) {
            // Worked case: k = 0.75 doubles to 1.5 and takes the second branch, k becomes 0.5, and
            // the result is -0.5 × (0.5 × -1.5 - 1) = 0.875.
            if ((k *= 2f) < 1f) return 0.5f * k * k;
            return -0.5f * ((k -= 1f) * (k - 2f) - 1f);
        }
    }
    
    public class Cubic : EasingFunction {
        public override float In (float k) { return k * k * k; }
        /// <summary>
        /// (k -= 1f) is evaluated first, so k = 0.5 gives 1 + (-0.5)³ = 0.875.
        /// </summary>
        public override float Out (float k) { return 1f + ((k -= 1f) * k * k); }

        public override float InOut(float k) {
            if ((k *= 2f) < 1f) return 0.5f * k * k * k;
            return 0.5f * ((k -= 2f) * k * k + 2f);
        }
    }
    
    public class Quartic : EasingFunction {
        public override float In (float k) { return k * k * k * k; }
        public override float Out (float k) { return 1f - ((k -= 1f) * k * k * k); }

        public override float InOut(float k) {
            if ((k *= 2f) < 1f) return 0.5f * k * k * k * k;
            return -0.5f * ((k -= 2f) * k * k * k - 2f);
        }
    }
    
    public class Quintic : EasingFunction {
        public override float In (float k) { return k * k * k * k * k; }
        public override float Out (float k) { return 1f + ((k -= 1f) * k * k * k * k); }

        public override float InOut(float k) {
            if ((k *= 2f) < 1f) return 0.5f * k * k * k * k * k;
            return 0.5f * ((k -= 2f) * k * k * k * k + 2f);
        }
    }
    
    public class Sinusoidal : EasingFunction {
        public override float In (float k) { return 1f - Mathf.Cos(k * Mathf.PI / 2f); }
        public override float Out (float k) { return Mathf.Sin(k * Mathf.PI / 2f); }
        public override float InOut(float k) { return 0.5f * (1f - Mathf.Cos(Mathf.PI * k)); }
    }
    
    public class Exponential : EasingFunction {
        /// <summary>
        /// 1024^(k-1) equals 2^(10(k-1)), which is 1/1024 rather than 0 at k = 0, so zero is
        /// returned explicitly; Out pins k = 1 the same way.
        /// </summary>
        public override float In (float k) { return k == 0f ? 0f : Mathf.Pow(1024f, k - 1f); }
        public override float Out (float k) { return k == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * k); }

        public override float InOut(float k) {
            if (k == 0f || k == 1f) return k;
            if ((k *= 2f) < 1f) return 0.5f * Mathf.Pow(1024f, k - 1f);
            return 0.5f * (-Mathf.Pow(2f, -10f * (k - 1f)) + 2f);
        }
    }
    
    public class Circular : EasingFunction {
        public override float In (float k) {
            return 1f - Mathf.Sqrt(1f - k * k);
        }
        public override float Out (float k) {
            return Mathf.Sqrt(1f - ((k -= 1f) * k));
        }
        public override float InOut(float k) {
            if ((k *= 2f) < 1f) return -0.5f * (Mathf.Sqrt(1f - k * k) - 1f);
            return 0.5f * (Mathf.Sqrt(1f - (k -= 2f) * k) + 1f);
        }
    }
    
    public class Elastic : EasingFunction {
        public override float In (float k) {
            // At k = 0 the raw formula gives about -1/1024 rather than 0, so both ends are
            // returned directly; InOut has no such guard.
            if (k == 0) return 0f;
            if (k == 1) return 1f;
            return -Mathf.Pow(2f, 10f * (k -= 1f)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f);
        }
        public override float Out (float k) {
            if (k == 0) return 0f;
            if (k == 1) return 1f;
            return Mathf.Pow(2f, -10f * k) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f) + 1f;
        }
        public override float InOut(float k) {
            if ((k *= 2f) < 1f) return -0.5f * Mathf.Pow(2f, 10f * (k -= 1f)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f);
            return Mathf.Pow(2f, -10f * (k -= 1f)) * Mathf.Sin((k - 0.1f) * (2f * Mathf.PI) / 0.4f) * 0.5f + 1f;
        }
    }
    
    public class Back : EasingFunction {
        /// <summary>
        /// s sets how far Back overshoots: In(0.5) = 0.25 × (2.70158 × 0.5 - 1.70158) ≈ -0.088,
        /// dipping below the start before rising. s2 scales it by 1.525 for InOut.
        /// </summary>
        private float s = 1.70158f;
        private float s2 = 1.70158f * 1.525f;

        public override float In (float k) { return k * k * ((s + 1f) * k - s); }
        public override float Out (float k) { return (k -= 1f) * k * ((s + 1f) * k + s) + 1f; }

        public override float InOut(float k) {
            if ((k *= 2f) < 1f) return 0.5f * (k * k * ((s2 + 1f) * k - s2));
            return 0.5f * ((k -= 2f) * k * ((s2 + 1f) * k + s2) + 2f);
        }
    }
    
    public class Bounce : EasingFunction {
        /// <summary>
        /// In mirrors Out on both axes, so In(0.25) = 1 - Out(0.75).
        /// </summary>
        public override float In (float k) { return 1f - Out(1f - k); }

        public override float Out (float k) {
            // Four parabolas of curvature 7.5625, which is 2.75 squared, so the first one reaches
            // exactly 1 at k = 1/2.75. Each later piece is centred in its interval and bottoms out
            // at 0.75, 0.9375 and 0.984375, giving ever smaller bounces.
            if (k < (1f / 2.75f)) {
                return 7.5625f * k * k;
            } else if (k < (2f / 2.75f)) {
                return 7.5625f * (k -= (1.5f / 2.75f)) * k + 0.75f;
            } else if (k < (2.5f / 2.75f)) {
                return 7.5625f * (k -= (2.25f / 2.75f)) * k + 0.9375f;
            } else {
                return 7.5625f * (k -= (2.625f / 2.75f)) * k + 0.984375f;
            }
        }

        public override float InOut(float k) {
            // Unlike the other InOuts, this one composes the class's own In and Out over the two
            // doubled halves.
            if (k < 0.5f) return In(k * 2f) * 0.5f;
            return Out(k * 2f - 1f) * 0.5f + 0.5f;
        }
    }

	// Factory method to invoke easing methods.
	public static EasingFunction Create(EasingMethod method)
	{
		switch (method)
		{
			case EasingMethod.Linear:
			    return new Linear();
			case EasingMethod.Quadratic:
				return new Quadratic();
			case EasingMethod.Cubic:
				return new Cubic();
			case EasingMethod.Quartic:
				return new Quartic();
			case EasingMethod.Quintic:
				return new Quintic();
			case EasingMethod.Sinusoidal:
				return new Sinusoidal();
			case EasingMethod.Exponential:
				return new Exponential();
			case EasingMethod.Circular:
				return new Circular();
			case EasingMethod.Elastic:
				return new Elastic();
			case EasingMethod.Back:
				return new Back();
			case EasingMethod.Bounce:
				return new Bounce();
			// Any value outside the eleven members, such as an integer cast to the enum, yields
			// null.
			default:
				return null;
		}
	}
}
