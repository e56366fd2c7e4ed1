// Kinds of area (at most 32: AreaDefinitionData.nextAllowedTypeMask is a bit mask of them).
public enum AreaTypeTag
{
	TypeA,
	TypeB,
	TypeC,
	TypeD,
	TypeE,
	TypeF,
	TypeG,
	TypeH_Start
}
