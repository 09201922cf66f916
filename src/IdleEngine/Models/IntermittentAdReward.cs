namespace IdleEngine.Models
{
	/// <summary>
	/// One row of the intermittent ad rewards: its boost, whether a video ad must be watched for
	/// it, and the running total of row weights up to it (for the weighted pick).
	/// </summary>
	public struct IntermittentAdReward
	{
		public readonly bool requiresAd;
		public readonly Boost boost;
		public readonly float accumulatedWeight;

		public IntermittentAdReward(bool requiresAd, Boost boost, float accumulatedWeight)
		{
			this.requiresAd = requiresAd;
			this.boost = boost;
			this.accumulatedWeight = accumulatedWeight;
		}

		/// <summary>
		/// A fresh copy of the row's boost for one payout, so each payout starts its own timer and
		/// its amount is worked out at the time it is given.
		/// </summary>
		public Boost GetCurrentBoost()
		{
			return new Boost(boost);
		}
	}
}
