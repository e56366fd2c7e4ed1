// Set once by a coroutine when it is done; another waits for it with WaitForFinishSignal.
public class FinishSignal
{
	public bool Triggered { get; private set; }

	public void Trigger()
	{
		Triggered = true;
	}
}
