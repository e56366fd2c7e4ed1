// Stand-in for the FreeType font add-on's FreetypeFont asset (not available here): the type only.
public class FreetypeFont
{
}
