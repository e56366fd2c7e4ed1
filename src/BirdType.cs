// Saved by name in progress files and as a short in replays (-1 where a replay has no bird).
public enum BirdType
{
	Undefined = -1,
	Franky,
	Frida,
	Brainy,
	Ramses,
	PinkBat,
	Rocky,
	Phoenix,
	Dragon,
	Blocky,
	Realistic
}
