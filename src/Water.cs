/*
 * Draws one large flat textured quad as water. Initialize builds four vertices, scales them to a
 * square 32768 units wide centred on the origin, uploads them to a vertex buffer and loads a
 * texture; it must run before Draw. Draw sets render states and effect parameters from the shared
 * EngineGame objects, using the chosen player's view and projection, then draws the buffer as a
 * two-triangle strip in each pass of the water technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
	//  Used to render "bad" shorelines
	public class Water
	{
		const float WATER_QUAD_SIZE = 32768.0f;
		VertexDeclaration waterVertexDeclaration;
		VERT_POS_NORM_COLOR_TEX2[] waterVertices;
		VertexBuffer vertBuff;
		Texture2D texture;
	
		public void Initialize()
		{
            //
            // Water data
            //
            // 4 points, left upper, right upper, left lower, right lower
            waterVertexDeclaration = new VertexDeclaration(EngineGame.m_Graphics.GraphicsDevice, VERT_POS_NORM_COLOR_TEX2.VertexElements);

			// In strip order these corners make triangles (0,1,2) and (1,2,3), which together
			// cover the square.
			Vector3 P0 = new Vector3(+1.0f, 0.0f, +1.0f);
			Vector3 P1 = new Vector3(+1.0f, 0.0f, -1.0f);
			Vector3 P2 = new Vector3(-1.0f, 0.0f, +1.0f);
			Vector3 P3 = new Vector3(-1.0f, 0.0f, -1.0f);

			Vector3 vNormal = new Vector3(0.0f, 1.0f, 0.0f);
			Color diffuse = new Color(60, 94, 169, 255);

			waterVertices = new VERT_POS_NORM_COLOR_TEX2[4];
			// The first texture coordinate runs 0 to 64 across the quad and the second runs 0 to
			// 32.
			waterVertices[0] = new VERT_POS_NORM_COLOR_TEX2(P0, vNormal, diffuse, 0.0f, 0.0f, 0.0f * 0.5f, 0.0f * 0.5f);
			waterVertices[1] = new VERT_POS_NORM_COLOR_TEX2(P1, vNormal, diffuse, 64.0f, 0.0f, 0.5f * 64.0f, 0.0f * 0.5f);
			waterVertices[2] = new VERT_POS_NORM_COLOR_TEX2(P2, vNormal, diffuse, 0.0f, 64.0f, 0.0f * 0.5f, 0.5f * 64.0f);
			waterVertices[3] = new VERT_POS_NORM_COLOR_TEX2(P3, vNormal, diffuse, 64.0f, 64.0f, 0.5f * 64.0f, 0.5f * 64.0f);

			// Scaling by 16384 turns the unit corners at plus or minus 1 into plus or minus 16384.
			waterVertices[0].Position = waterVertices[0].Position * WATER_QUAD_SIZE * 0.5f;
			waterVertices[1].Position = waterVertices[1].Position * WATER_QUAD_SIZE * 0.5f;
			waterVertices[2].Position = waterVertices[2].Position * WATER_QUAD_SIZE * 0.5f;
			waterVertices[3].Position = waterVertices[3].Position * WATER_QUAD_SIZE * 0.5f;

			vertBuff = new VertexBuffer(EngineGame.m_Graphics.GraphicsDevice, waterVertices.Length * VERT_POS_NORM_COLOR_TEX2.SizeInBytes, BufferUsage.None);
            vertBuff.SetData(waterVertices);

			//  Load the texture now
			texture = Menu.game.Content.Load<Texture2D>("textures\\water\\wave_norm");

		}

		public void Draw(GameTime gameTime, int playerIndex, int qIndex)
		{
			// With culling off, the quad is drawn whichever side the camera views it from.
			EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
			EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;

			EngineGame.EffectParametersStruct effectParams = EngineGame.m_EffectParams;

			EngineGame.m_Effect.CurrentTechnique = effectParams.T_Water;
            EngineGame.m_Graphics.GraphicsDevice.VertexDeclaration = waterVertexDeclaration;
			EngineGame.m_Graphics.GraphicsDevice.Vertices[0].SetSource(vertBuff, 0, VERT_POS_NORM_COLOR_TEX2.SizeInBytes);


			effectParams.Texture3.SetValue(texture);

			Matrix matWorldViewProj = Matrix.Identity;

			// The world part is identity, so the vertices go to view and projection without a
			// world transform.
			matWorldViewProj = Matrix.Multiply(matWorldViewProj, EngineGame.m_Players[playerIndex].qBuffer[qIndex].view);
			matWorldViewProj = Matrix.Multiply(matWorldViewProj, EngineGame.m_Players[playerIndex].m_Projection);

			effectParams.matWorldViewProj.SetValue(matWorldViewProj);
			effectParams.matTexProj.SetValue(Matrix.Multiply(EngineGame.m_Players[playerIndex].qBuffer[qIndex].view, EngineGame.m_Players[playerIndex].m_Projection));
			effectParams.Texture0.SetValue(texture);
			effectParams.Texture1.SetValue(texture);
			effectParams.fSpecularPower.SetValue(8.0f);

            Vector3 vWater = new Vector3(19660.8f, 0f, -3276.8f);
            effectParams.vecWorldOffset.SetValue(vWater);

			EngineGame.m_Effect.Begin();

			foreach (EffectPass pass in EngineGame.m_Effect.CurrentTechnique.Passes)
			{
				pass.Begin();
				EngineGame.m_Graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
				pass.End();
			}

			EngineGame.m_Effect.End();
			// The specular power is set to 24 once the water is drawn, so the 8 used here does not
			// stay on the shared effect.
			effectParams.fSpecularPower.SetValue(24.0f);
		}
	}
}
