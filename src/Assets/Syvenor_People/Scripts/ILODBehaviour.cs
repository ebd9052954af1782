// A level-of-detail rule that LOD_Exceptions can force on or off, and later return to its own rule.
public interface ILODBehaviour
{
	void Override(LOD_Exceptions.LODOverride O);
	void Return();
}
