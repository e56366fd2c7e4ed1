// The boost power: the flight controller flies faster (its boost flag) until the boost runs out.
internal class BoostEffectLogic : AbstractEffectLogic
{
	public BoostEffectLogic(float duration) : base(duration, 0f, 0f, 0f)
	{
	}

	protected override void Initialized()
	{
		bird.physicsController.BoostStarted();
	}

	protected override void Restarted()
	{
		bird.physicsController.BoostStarted();
	}

	protected override void Activating(float alpha)
	{
	}

	protected override void Activated()
	{
	}

	protected override void Alarm(float alpha)
	{
	}

	protected override void AlarmEnded()
	{
	}

	protected override void Deactivating(float alpha)
	{
	}

	protected override void Expired()
	{
		bird.physicsController.BoostEnded();
	}
}
