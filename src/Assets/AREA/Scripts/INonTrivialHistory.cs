// An object whose history is drawn over a span (a path, a trail) rather than simply set at the cursor:
// the historians fetch its properties' samples and hand them over as a package.
public interface INonTrivialHistory
{
	SharedProperty[] GetNonTrivialProperties();
	void NonTrivialRender(NTHistoryPackage Package, bool Comparison);
	void NonTrivialCancel();
	void NonTrivialComparison(NTHistoryPackage Package);
}
