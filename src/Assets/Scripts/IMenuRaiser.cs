/// <summary>
/// Something that raises an InteractionMenu and is told which option the user picked.
/// </summary>
public interface IMenuRaiser {
	void SelectedMenuItem(string S);
}
