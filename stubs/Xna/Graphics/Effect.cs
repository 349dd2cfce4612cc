// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Effect, EffectTechnique, EffectPass,
// EffectParameter, their collections, EffectPool and BasicEffect (headless; written from the game's calls).
// An effect is its interface only (technique and parameter names); no shader runs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>An effect: named techniques with passes, and named parameters that store what is set.</summary>
    public class Effect
    {
        /// <summary>An effect with these techniques (the first is current) and parameters.</summary>
        internal Effect(IList<EffectTechnique> techniques, IList<EffectParameter> parameters)
        {
            Techniques = new EffectTechniqueCollection(techniques);
            Parameters = new EffectParameterCollection(parameters);
            CurrentTechnique = techniques.Count > 0 ? techniques[0] : null;
        }

        /// <summary>The technique drawn with.</summary>
        public EffectTechnique CurrentTechnique { get; set; }

        /// <summary>The techniques, by index or name.</summary>
        public EffectTechniqueCollection Techniques { get; private set; }

        /// <summary>The parameters, by index or name.</summary>
        public EffectParameterCollection Parameters { get; private set; }

        /// <summary>Starts drawing with the current technique (3.1).</summary>
        public void Begin()
        {
        }

        /// <summary>Ends drawing (3.1).</summary>
        public void End()
        {
        }

        /// <summary>Sends changed parameters to the device inside a pass (3.1).</summary>
        public void CommitChanges()
        {
        }
    }

    /// <summary>A technique: a name and its passes.</summary>
    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name, int passCount)
        {
            Name = name;
            List<EffectPass> passes = new List<EffectPass>();
            for (int i = 0; i < passCount; i++)
            {
                passes.Add(new EffectPass());
            }
            Passes = new EffectPassCollection(passes);
        }

        /// <summary>The technique's name.</summary>
        public string Name { get; private set; }

        /// <summary>The passes, in order.</summary>
        public EffectPassCollection Passes { get; private set; }
    }

    /// <summary>One pass of a technique.</summary>
    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        /// <summary>Starts the pass (3.1).</summary>
        public void Begin()
        {
        }

        /// <summary>Ends the pass (3.1).</summary>
        public void End()
        {
        }
    }

    /// <summary>A named effect parameter; SetValue stores the value.</summary>
    public sealed class EffectParameter
    {
        private object m_Value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        /// <summary>The parameter's name.</summary>
        public string Name { get; private set; }

        /// <summary>Sets a float.</summary>
        public void SetValue(float value) { m_Value = value; }

        /// <summary>Sets an int.</summary>
        public void SetValue(int value) { m_Value = value; }

        /// <summary>Sets a bool.</summary>
        public void SetValue(bool value) { m_Value = value; }

        /// <summary>Sets a Vector3.</summary>
        public void SetValue(Vector3 value) { m_Value = value; }

        /// <summary>Sets a Vector4.</summary>
        public void SetValue(Vector4 value) { m_Value = value; }

        /// <summary>Sets a Matrix.</summary>
        public void SetValue(Matrix value) { m_Value = value; }

        /// <summary>Sets a copy of a Vector2 array, as the device would.</summary>
        public void SetValue(Vector2[] value) { m_Value = value.Clone(); }

        /// <summary>Sets a copy of a Matrix array, as the device would.</summary>
        public void SetValue(Matrix[] value) { m_Value = value.Clone(); }

        /// <summary>Sets a texture.</summary>
        public void SetValue(Texture value) { m_Value = value; }
    }

    /// <summary>The techniques of an effect; an unknown name gives null.</summary>
    public sealed class EffectTechniqueCollection : NamedCollection<EffectTechnique>
    {
        internal EffectTechniqueCollection(IList<EffectTechnique> list) : base(list, item => item.Name)
        {
        }

        /// <summary>The technique of that name, or null.</summary>
        public EffectTechnique this[string name]
        {
            get
            {
                return Find(name);
            }
        }
    }

    /// <summary>The passes of a technique.</summary>
    public sealed class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection(IList<EffectPass> list) : base(list)
        {
        }
    }

    /// <summary>The parameters of an effect; an unknown name gives null.</summary>
    public sealed class EffectParameterCollection : NamedCollection<EffectParameter>
    {
        internal EffectParameterCollection(IList<EffectParameter> list) : base(list, item => item.Name)
        {
        }

        /// <summary>The parameter of that name, or null.</summary>
        public EffectParameter this[string name]
        {
            get
            {
                return Find(name);
            }
        }
    }

    /// <summary>Parameters shared between effects (3.1); nothing is shared here.</summary>
    public sealed class EffectPool
    {
    }

    /// <summary>The built-in effect: one technique of one pass, and the matrices and switches the game sets.</summary>
    public class BasicEffect : Effect
    {
        /// <summary>A basic effect (3.1 form).</summary>
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(new[] { new EffectTechnique("BasicEffect", 1) }, new EffectParameter[0])
        {
        }

        /// <summary>World matrix.</summary>
        public Matrix World { get; set; } = Matrix.Identity;

        /// <summary>View matrix.</summary>
        public Matrix View { get; set; } = Matrix.Identity;

        /// <summary>Projection matrix.</summary>
        public Matrix Projection { get; set; } = Matrix.Identity;

        /// <summary>Whether vertex colours are used.</summary>
        public bool VertexColorEnabled { get; set; }
    }
}
