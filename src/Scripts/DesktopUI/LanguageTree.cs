/*
 * Builds a browsable tree of script commands from a language definition text asset and hands it to
 * a TreeList for display. Start loads the asset into Def and calls Populate. Populate chooses
 * which command contexts to include from Context, has Def build its category tree for them, and
 * converts each category into tree items, with AddTree recursing through nested categories.
 * ChangeContext swaps the context name and target object, then rebuilds the whole tree.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguageTree : MonoBehaviour
{
	[HideInInspector]
	public LanguageDefinition Def = new LanguageDefinition();
	List<TreeList.TreeItem> TList = new List<TreeList.TreeItem>();
	public TreeList Tree;
	/// <summary>
	/// Resources path, given without a file extension.
	/// </summary>
	public string LanguageDefinitionFile = "Scripting/ScriptLanguage";
	string Context = "world";
	public GameObject ContextTarget;

	void AddTree(LanguageDefinition.CategoryTreeItem CTI, TreeList.TreeItem TI)
	{
		// N gets its subcategories and commands first, and is attached to TI only at the end.
		TreeList.TreeItem N=new TreeList.TreeItem();
		N.Text = CTI.Name;
		if(CTI.Children != null)
		{
			foreach(LanguageDefinition.CategoryTreeItem CT in CTI.Children)
			{
				AddTree(CT, N);
			}
		}
		if(CTI.Commands!=null)
		{
			foreach(LanguageDefinition.Command K in CTI.Commands)
			{
				// A property command yields one item per SharedProperty component on
				// ContextTarget: with properties A and B and command Get, the items read "<b>A</b>
				// - Get" and "<b>B</b> - Get". With no ContextTarget it yields nothing.
				if(K.Context != LanguageDefinition.Command.ContextType.property)
				{
					TreeList.TreeItem T=new TreeList.TreeItem();
					T.Text = K.FriendlyName;
					N.Children.Add(T);
				}else{
					if(ContextTarget!=null)
					{
						SharedProperty[] Props = ContextTarget.GetComponents<SharedProperty>();
						foreach(SharedProperty SP in Props)
						{
							TreeList.TreeItem T=new TreeList.TreeItem();
							T.Text = "<b>"+SP.Name+"</b> - " + K.FriendlyName;
							N.Children.Add(T);
						}
					}
				}
			}
		}
		TI.Children.Add(N);
	}

	void Start()
	{
		TextAsset myFile=(TextAsset)Resources.Load(LanguageDefinitionFile);
		string definition = myFile.text;

		Def.Load(definition);

		Populate();
	}

	public void Populate()
	{
		Tree.Tree.Clear();
		LanguageDefinition.Command.ContextType[] Con = new LanguageDefinition.Command.ContextType[]{LanguageDefinition.Command.ContextType.none};
		
		// Any name other than "object", such as the default "world", keeps only commands of
		// context none.
		if(Context == "object") { Con = new LanguageDefinition.Command.ContextType[]{LanguageDefinition.Command.ContextType.model, LanguageDefinition.Command.ContextType.property}; }
		
		Def.BuildTreeFor(Con);
		
		// TList is reused, so it is emptied before the rebuild.
		TList.Clear();
		// Top-level categories repeat AddTree's logic, but their items go into TList instead of
		// under a parent item.
		foreach(LanguageDefinition.CategoryTreeItem CTI in Def.CategoryTree)
		{
			TreeList.TreeItem TI =new TreeList.TreeItem();
			TI.Text = CTI.Name;
			if(CTI.Children != null)
			{
				foreach(LanguageDefinition.CategoryTreeItem CT in CTI.Children)
				{
					AddTree(CT, TI);
				}
			}
			if(CTI.Commands!=null)
			{
				foreach(LanguageDefinition.Command K in CTI.Commands)
				{
					if(K.Context != LanguageDefinition.Command.ContextType.property)
					{
						TreeList.TreeItem T=new TreeList.TreeItem();
						T.Text = K.FriendlyName;
						TI.Children.Add(T);
					}else{
						if(ContextTarget!=null)
						{
							SharedProperty[] Props = ContextTarget.GetComponents<SharedProperty>();
							foreach(SharedProperty SP in Props)
							{
								TreeList.TreeItem T=new TreeList.TreeItem();
								T.Text = "<b>"+SP.Name+"</b> - " + K.FriendlyName;
								TI.Children.Add(T);
							}
						}
					}
				}
			}
			TList.Add(TI);
		}
		Tree.SetTreeList(TList);
	}

	public void ChangeContext(string ContextName, GameObject Target=null)
	{
		// Target defaults to null, which drops all property entries on the rebuild.
		ContextTarget = Target;
		Context = ContextName;
		Populate();
	}
}
