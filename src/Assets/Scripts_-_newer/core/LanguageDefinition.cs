/*
 * Parses an XML command language into Command objects and groups them into a category tree. Each
 * "function" element becomes a Command, and each of its "argument" children becomes a Parameter.
 * Load appends to Commands, which is never cleared, and then rebuilds CategoryTree from every
 * command held so far. The BuildTreeFor overloads rebuild that same shared CategoryTree from only
 * the commands whose Context matches. Every build clears CategoryTree first, so it holds only the
 * most recent build.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;


public class LanguageDefinition
{
	public class Command
	{
		public enum ContextType
		{
			none,	//the command has no need, asks for no specific knowledge about the object or event in context
			model,	//the command wants to know about the 3D model
			property,	//the command is in the context of a property. The first parameter will be the instantiated property name. Subsequent parameters will be bound to objects in scene.
		}

		public string Name;
		public string FriendlyName;
		public string Description;
		public string Category;
		public ContextType Context = ContextType.none;
		public string AssignContextTo;	//if a parameter is supplied by default in the context of a model, key it here
		public List<Parameter> Parameters;
	}

	public class Parameter
	{
		public string Name;
		public string Description;
		public string Options;
		public string Type;
		public string Values;
		public string Default;
		public string FriendlyName;

		/// <summary>
		/// Attributes apply in document order. "required" and "context" each append a flag letter
		/// to Options, giving "RC" or "CR" when both are present. "altname" wins over "name"
		/// whichever comes first, because "name" only fills FriendlyName while it is still empty.
		/// </summary>
		public void Load(XmlNode N)
		{

			foreach(XmlAttribute A in N.Attributes)
			{
				if(A.Name == "name") { this.Name = A.Value; if(FriendlyName==null || FriendlyName=="") { FriendlyName = A.Value; }  }
				if(A.Name == "type") { this.Type = A.Value.ToLower(); }
				if(A.Name == "values") { this.Values = A.Value; }
				if(A.Name == "required") { Options += "R"; }
				if(A.Name == "context") { Options += "C"; }
				// Type becomes "fixed" here, but a "type" attribute that comes later in the
				// element overwrites it.
				if(A.Name == "value") { Type="fixed"; Values = A.Value; }	//the value is utterly forced
				if(A.Name == "default") { Default = A.Value; }
				if(A.Name == "altname") { FriendlyName = A.Value; }
			}
		}
	}

	public class CategoryTreeItem
	{
		public string Name;
		public List<CategoryTreeItem> Children;
		public List<Command> Commands;
	}

	public List<CategoryTreeItem> CategoryTree = new List<CategoryTreeItem>();

	public List<Command> Commands = new List<Command>();

	/// <summary>
	/// LoadXml throws on malformed XML, and a function without a "name" attribute throws as well.
	/// Neither case is caught here. Each function also needs a "category" child, because
	/// BuildCommandTree splits that category string. A command with no "argument" children keeps
	/// Parameters null.
	/// </summary>
	public void Load(string definition)
	{
		XmlDocument defin = new XmlDocument();
		defin.LoadXml(definition);
		foreach(XmlNode fun in defin.GetElementsByTagName("function"))
		{
			Command C = new Command();
			C.Name = fun.Attributes["name"].Value;
			foreach(XmlNode t in fun.ChildNodes)
			{
				if(t.Name == "category") { C.Category = t.InnerText; }
				if(t.Name == "name") { C.FriendlyName = t.InnerText; }
				if(t.Name == "context")
				{
					// The match ignores case. "object" maps to model, and any other text, "none"
					// included, maps to none.
					switch(t.InnerText.ToLower())
					{
						case "object": C.Context = Command.ContextType.model; break;
						case "property": C.Context = Command.ContextType.property; break;
						default: C.Context = Command.ContextType.none; break;
					}
				}
				if(t.Name == "argument")
				{
					if(C.Parameters == null) { C.Parameters = new List<Parameter>(); }
					Parameter P = new Parameter();
					// If a parameter fails to load, a warning is logged and that parameter is
					// skipped, but the command is still added.
					try{
						P.Load(t);
						C.Parameters.Add(P);
					} catch
					{
						Debug.LogWarning("Unable to interpret parameter!");
					}
				}
			}
			Commands.Add(C);
		}
		BuildCommandTree();
	}


	/// <summary>
	/// For a top-level call with "Math/Trig/Basic", this finds or creates "Math" in CategoryTree.
	/// It then recurses with Under set, for "Trig" and then "Basic", and returns the "Basic" node.
	/// Nodes are matched by exact name, so commands with the same path share one node.
	/// </summary>
	private CategoryTreeItem DefineCategory(string Name, CategoryTreeItem Under = null)
	{
		if(Under == null)
		{
			string[] Parts = Name.Split('/');
			string key = Parts[0];

			CategoryTreeItem U=null;

			foreach(CategoryTreeItem D in CategoryTree)
			{
				if(D.Name == key) { U = D; break; }
			}

			if(U == null)
			{
				CategoryTreeItem NewCat = new CategoryTreeItem();
				NewCat.Name = key;
				CategoryTree.Add(NewCat);
				U = NewCat;
			}

			for(int z=1;z<Parts.Length;z++)
			{
				// Calls with Under set never split on '/', so only the top-level call breaks the
				// path apart.
				U = DefineCategory(Parts[z], U);
			}
			return U;
		}

		CategoryTreeItem V = null;

		if(Under.Children == null) { Under.Children = new List<CategoryTreeItem>(); }
		foreach(CategoryTreeItem D in Under.Children)
		{
			if(D.Name == Name) { V = D; break; }
		}
		if(V == null)
		{
			CategoryTreeItem NewCat = new CategoryTreeItem();
			NewCat.Name = Name;
			if(Under.Children == null) { Under.Children = new List<CategoryTreeItem>(); }
			Under.Children.Add(NewCat);
			V = NewCat;
		}
		return V;
	}

	/// <summary>
	/// Called at the end of Load, so every command lands in the tree whatever its context.
	/// </summary>
	private void BuildCommandTree()
	{
		CategoryTree.Clear();
		foreach(Command C in Commands)
		{
			CategoryTreeItem catt = DefineCategory(C.Category);
			if(catt.Commands==null) { catt.Commands = new List<Command>(); }
			catt.Commands.Add(C);
		}
	}

	public void BuildTreeFor(Command.ContextType Con)
	{
		CategoryTree.Clear();
		foreach(Command C in Commands)
		{
			if(C.Context == Con)
			{
				CategoryTreeItem catt = DefineCategory(C.Category);
				if(catt.Commands==null) { catt.Commands = new List<Command>(); }
				catt.Commands.Add(C);
			}
		}
	}

	/// <summary>
	/// A command is included if its Context equals any entry in the array. An empty array leaves
	/// the tree empty.
	/// </summary>
	public void BuildTreeFor(Command.ContextType[] Con)
	{
		CategoryTree.Clear();
		foreach(Command C in Commands)
		{
			bool Add = false;
			foreach(Command.ContextType CT in Con)
			{
				if(C.Context == CT) { Add = true; break; }
			}

			if(Add)
			{
				CategoryTreeItem catt = DefineCategory(C.Category);
				if(catt.Commands==null) { catt.Commands = new List<Command>(); }
				catt.Commands.Add(C);
			}
		}
	}


}
