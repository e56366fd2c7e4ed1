namespace Generation
{
    // One decoration: which asset (stage and index in Area.GetDecorations) on which ground vertex, and how it
    // is tilted, pushed back, scaled and mirrored (flipX is 1 or -1).
    public class DecorationInfo
    {
        public AreaData areaData;
        public int stage;
        public int index;
        public SurfaceVertex vertex;
        public float angleLimit;
        public float zRandomDisplacement;
        public float scaleModifier;
        public float flipX;
    }
}
