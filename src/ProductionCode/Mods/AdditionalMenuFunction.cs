// A plug-in pull-down of MapUI's top bar (e.g. PeopleList): MapUI sizes the pull-down from it, draws it, and tells it when it opens and closes.
public interface AdditionalMenuFunction
{
	void Draw(float width);
	float GetHeight();
	float GetWidth();
	void OnExpand();
	void OnCollapse();
}
