/*
 * Spawns one particle effect prefab when the step begins, places it relative to a named scene
 * asset, and then finishes straight away. Begin accepts only four particle type names and loads
 * the matching prefab from Resources. It then reads the optional comma-separated Position,
 * Rotation, Scale and Color strings into vectors and colours. When the target exists and Follow
 * parses true, a FollowPosition component keeps the effect tracking the target. Finished is called
 * on every path, including the error paths, so the step never holds the script.
 */
using UnityEngine;
using static ScriptSystem2;
using UnityEngine.UI;

public class scriptaddparticle : ScriptStep {

  public string Target;
  public string ParticleType;
  public string Position;
  public string Rotation;
  public string Scale;
  public string Color;
  public string Speed = "4";
  public string Follow = "true";
  public string Name;

  private GameObject particle;
  /// <summary>
  /// These defaults stay in place when the matching string is null or has no comma: no offset, no
  /// rotation and unit scale.
  /// </summary>
  private Vector3 OffSet = Vector3.zero;
  private Vector3 RotOffSet = Vector3.zero;
  private Vector3 ScaleOffSet = Vector3.one;

  public override void Begin () {
    base.Begin();

    GameObject dynamicobj = GameObject.Find("Dynamic Object Base");

    Debug.Log("Creating Particle");
    if (ParticleType.ToLower() == "particle_gas" ||
        ParticleType.ToLower() == "particle_liquid" ||
        ParticleType.ToLower() == "particle_solid" ||
        ParticleType.ToLower() == "particle_intake") {
          Debug.Log ("Instantiating Particle");
        // Instantiating a null result from Resources.Load throws, and the catch absorbs it.
        // Particle stays null, so the else branch below reports the missing prefab.
        try {
          particle = Instantiate(Resources.Load("prefabs/particle_prefabs/"+ParticleType) as GameObject);
				}
        catch {
          Debug.Log ("Failed to get particle prefab resource");
        }
        if (particle != null) {
          particle.AddComponent<ScriptedObject>();
          Debug.Log ("Particle Instantiated");


          GameObject target = VEAssetHierarchy.Find(Target);


          // Reads in Strings from Script as Vector3's.  Assumes: "posx,posy,posz"

          if (Position != null && Position.Contains(","))
          {
            // For example, "1,2,3" gives OffSet (1,2,3). Parts after the third are ignored, and a
            // string with only one comma logs a format error.
            string[] positions = Position.Split(',');
            if (positions.Length > 2) {
              OffSet = new Vector3(float.Parse(positions[0]), float.Parse(positions[1]), float.Parse(positions[2]));
            }
            else {
              Debug.Log("Error: Position not in correct format.");
            }
          }

          if (Rotation != null && Rotation.Contains(","))
          {
            string[] rotations = Rotation.Split(',');
            if (rotations.Length > 2) {
              RotOffSet = new Vector3(float.Parse(rotations[0]), float.Parse(rotations[1]), float.Parse(rotations[2]));
            }
            else {
              Debug.Log("Error: Rotation not in correct format.");
            }
          }

          if (Scale != null && Scale.Contains(","))
          {
            string[] scales = Scale.Split(',');
            if (scales.Length > 2) {
              ScaleOffSet = new Vector3(float.Parse(scales[0]), float.Parse(scales[1]), float.Parse(scales[2]));
            }
            else {
              Debug.Log("Error: Scale not in correct format.");
            }
          }

          ParticleSystem speedSystem = particle.GetComponentInChildren<ParticleSystem>();
          if (speedSystem != null) {
            var speedMain = speedSystem.main;
            // Speed defaults to "4". Only the first ParticleSystem found in the prefab hierarchy
            // gets this simulation speed.
            speedMain.simulationSpeed = ScriptStep.ParseFloat(Speed);
          }

          if (Color != null && Color.Contains(","))
          {
            string[] colors = Color.Split(',');

            // The first three parts set the particle start colour. A fourth part, as in
            // "1,0,0,0.5", is used only as the alpha of the renderer's material colour.
            if (colors.Length > 2) {
              var main = particle.GetComponentInChildren<ParticleSystem>().main;
              main.startColor = new Color(float.Parse(colors[0]), float.Parse(colors[1]), float.Parse(colors[2]));
              ParticleSystemRenderer rend = particle.GetComponentInChildren<ParticleSystemRenderer>();
              if (rend!=null) {
                if (colors.Length > 3) {
                  rend.material.color = new Color(float.Parse(colors[0]), float.Parse(colors[1]), float.Parse(colors[2]), float.Parse(colors[3]));
                }
                else {
                  rend.material.color = new Color(float.Parse(colors[0]), float.Parse(colors[1]), float.Parse(colors[2]));
                }
              }
            }
            else {
              Debug.Log("Error: Color not in correct format.");
            }
          }

          if (target != null) {
            Debug.Log("Target Object Found, parenting new " + ParticleType + " to " + Target);
            // With the target at (10,0,5) and Position "1,2,3", the particle lands at (11,2,8).
            // Without a target, OffSet is used as a world position.
            particle.transform.position = target.transform.position + OffSet;
          }
          else {
            Debug.Log("Target Object Not Found, new " + ParticleType + " set to global positioning");
            AlarmManager.AddError ("Unable to locate asset: " + Target, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            particle.transform.position = OffSet;
          }

          if (Name != null)
          {
            particle.name = Name;
          }

          particle.transform.localScale = ScaleOffSet;
          particle.transform.Rotate(RotOffSet);

          if (target!=null && ScriptStep.ParseBool(Follow)) {
            FollowPosition FP = particle.AddComponent<FollowPosition>();
            FP.ToFollow = target.transform;
            // Position was just set to the target's position plus OffSet, so this offset equals
            // OffSet. ROffset records the rotation after RotOffSet was applied.
            FP.Offset = particle.transform.position - target.transform.position;
            FP.Rotation = true;
            FP.ROffset = particle.transform.rotation.eulerAngles;
          }

          // Parenting happens last, and SetParent keeps the world pose by default, so the
          // placement above is unchanged.
          particle.transform.SetParent(dynamicobj.transform);
        }
        else {
            Debug.Log("Error: prefab not found");
        }
    }
    else{
        Debug.Log("Error: Incorrect particle type specified");
    }
    Finished();
}

}
