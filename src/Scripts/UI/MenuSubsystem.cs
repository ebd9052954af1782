using UnityEngine;

public class MenuSubsystem : MenuModule
{
	DisplayModeBase Base;

    public MenuSubsystem() {
        Name = "Systems";
    }

	public override float Draw(float width)
	{
		float y = 0;
		for (int i = 0; i < Base.Regions.Count; i++)
		{
            if (Base.Regions[i].Region.enabled)
            {
                if (GUI.Button(new Rect(0, y, width, 25), Base.Regions[i].Region.Name, GUI.skin.GetStyle("ActiveButton")))
                {
                    Base.Activate(Base.Regions[i].Region.gameObject, false);
                }
            }
            else
            {
                if (GUI.Button(new Rect(0, y, width, 25), Base.Regions[i].Region.Name))
				{
                    Base.Activate(Base.Regions[i].Region.gameObject, true);
				}
            }

			y += 30;
		}

		return 30 * Base.Regions.Count;
	}

	public override float GetHeight()
	{
		if (Base == null)
		{
			Base = DataCore.GetCore().GetComponent<DisplayModeBase>();
		}
		return 30 * Base.Regions.Count;
	}

	public override bool IsActive()
	{
		if (Base == null)
		{
			Base = DataCore.GetCore().GetComponent<DisplayModeBase>();
		}
		if (Base != null && Base.Regions.Count > 1)
			return true;
		return false;
	}
}
