/*
 * Classifies a weapon sub-mesh by its name into a render type and an effect pass index. Names are
 * compared exactly and case-sensitively. Any other name, including null, becomes Weapon with pass
 * 1.
 */
namespace Engine
{
    public class WeaponsMesh
    {
        public WeaponMeshType renderType;

        public int effectPass;

        public void SetRenderType(string name)
        {
            // Both hand meshes share the Skin type and pass 0.
            if (name == "fpshand_L" || name == "fpshand_R")
            {
                renderType = WeaponMeshType.Skin;
                effectPass = 0;
            }
            else if (name == "optical_ambient")
            {
                renderType = WeaponMeshType.AmbientLens;
                effectPass = 3;
            }
            else if (name == "optical_environment")
            {
                renderType = WeaponMeshType.EnvLens;
                effectPass = 4;
            }
            else if (name == "optical_sight")
            {
                renderType = WeaponMeshType.Sights;
                effectPass = 2;
            }
            else if (name == "muzzle")
            {
                renderType = WeaponMeshType.Muzzle;
                // Muzzle and reticle both get -1, which selects none of the passes numbered 0 to 4
                // used for the other types.
                effectPass = -1;
            }
            else if (name == "reticle")
            {
                renderType = WeaponMeshType.Reticle;
                effectPass = -1;
            }
            else
            {
                renderType = WeaponMeshType.Weapon;
                effectPass = 1;
            }
        }
    }
}
