using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The drawing half of SpriteBatcher: meshes become batches, and each batch one draw call.
    /// </summary>
    public partial class SpriteBatcher
    {
        /// <summary>
        /// ushort indices reach at most this many vertices in one draw call.
        /// </summary>
        private const int MaxBatchVertices = ushort.MaxValue + 1;

        /// <summary>
        /// Uniform names the batcher sets when the effect has them.
        /// </summary>
        private const string ModelViewParameter = "u_modelView";
        private const string ProjScaleShiftParameter = "u_projScaleShift";
        private const string CameraCenterParameter = "u_cameraCenter";
        private const string AmbientLightParameter = "u_ambientLight";
        private const string LightDataParameter = "u_LightData";

        /// <summary>
        /// The most likely lights of the current mesh, as indices into the light list.
        /// </summary>
        private readonly ShortPriorityList<int> _lightSortList = new ShortPriorityList<int>(LIGHT_COUNT);
        private readonly float[] _lightData = new float[LIGHT_COUNT * LIGHT_DATA_FLOAT_COUNT];

        /// <summary>
        /// Draws the meshes in order. A batch ends when the next mesh has other textures, the
        /// other space (screen or world), needs a light the active set lacks, or does not fit;
        /// each batch is one Flush. World meshes use camMatrix, screen-space meshes
        /// camMatrixScreenSpace; for the 2D path u_projScaleShift holds the clip scale (xy) and the
        /// offset added before scaling (zw). The sampler state is not applied here: each texture
        /// keeps the filter and clamp it was created with.
        /// </summary>
        public unsafe void DrawBatch(List<RenderMesh> meshes, SamplerState samplerState, Effect effect,
            Vector2 offsetAndFlipScaled, Vector2 offsetCameraWorld, Vector2 offsetAndFlipWorld, Vector2 viewSize,
            Matrix camMatrix, Matrix camMatrixScreenSpace, List<LightDefinition> lights, Vector3 ambientLight,
            SpriteBatchStats stats)
        {
            if (meshes.Count == 0)
                return;

            // Sized once for the whole list, since expanding drops the array's contents.
            int totalVertices = 0;
            int totalIndices = 0;
            foreach (RenderMesh mesh in meshes)
            {
                totalVertices += mesh.VertexCount;
                totalIndices += mesh.IndexCount;
            }
            ExpandVertexArray(Math.Min(totalVertices, MaxBatchVertices));
            ExpandIndexArray(totalIndices);

            EffectParameter modelView = effect.GetParameter(ModelViewParameter);
            EffectParameter projScaleShift = effect.GetParameter(ProjScaleShiftParameter);
            EffectParameter cameraCenter = effect.GetParameter(CameraCenterParameter);
            EffectParameter lightParameter = effect.GetParameter(LightDataParameter);
            if (cameraCenter != null)
                cameraCenter.SetValue(-offsetCameraWorld);

            bool useLights = lightParameter != null && lights != null && lights.Count > 0;
            ResetActiveLights();

            IntPtr vertPtr = _vertexHandle.AddrOfPinnedObject();
            VertexDefaultLit* vertices = (VertexDefaultLit*)vertPtr;
            ushort* indices = (ushort*)_indexHandle.AddrOfPinnedObject();
            int vertexCount = 0;
            int indexCount = 0;
            int batchTexture = 0;
            int batchTexture2 = 0;
            bool batchScreenSpace = false;

            foreach (RenderMesh mesh in meshes)
            {
                // A mesh beyond the reach of ushort indices cannot be drawn at all.
                if (mesh.VertexCount == 0 || mesh.VertexCount > _vertexArray.Length)
                    continue;

                bool newLights = false;
                if (useLights && !mesh.ScreenSpace)
                {
                    PickLights(mesh, lights);
                    newLights = CheckActiveLightSet(_lightSortList, lights);
                }

                if (vertexCount > 0 && (newLights
                    || mesh.TextureID != batchTexture || mesh.Texture2ID != batchTexture2 || mesh.ScreenSpace != batchScreenSpace
                    || vertexCount + mesh.VertexCount > _vertexArray.Length || indexCount + mesh.IndexCount > _indexArray.Length))
                {
                    FlushBatch(vertexCount, indexCount, batchTexture, batchTexture2, batchScreenSpace, effect, modelView, projScaleShift,
                        offsetAndFlipScaled, offsetCameraWorld, offsetAndFlipWorld, viewSize, camMatrix, camMatrixScreenSpace,
                        ambientLight, lightParameter, vertPtr, stats);
                    vertexCount = 0;
                    indexCount = 0;
                }
                // The batch before used the old lights; from here on the staged set is active.
                if (newLights)
                    SwapInNextActiveLights();

                if (vertexCount == 0)
                {
                    batchTexture = mesh.TextureID;
                    batchTexture2 = mesh.Texture2ID;
                    batchScreenSpace = mesh.ScreenSpace;
                }

                for (int i = 0; i < mesh.VertexCount; i++)
                    vertices[vertexCount + i] = mesh.Vertices[i];
                for (int i = 0; i < mesh.IndexCount; i++)
                    indices[indexCount + i] = (ushort)(vertexCount + mesh.Indices[i]);
                vertexCount += mesh.VertexCount;
                indexCount += mesh.IndexCount;
            }

            if (vertexCount > 0)
            {
                FlushBatch(vertexCount, indexCount, batchTexture, batchTexture2, batchScreenSpace, effect, modelView, projScaleShift,
                    offsetAndFlipScaled, offsetCameraWorld, offsetAndFlipWorld, viewSize, camMatrix, camMatrixScreenSpace,
                    ambientLight, lightParameter, vertPtr, stats);
            }
        }

        private void FlushBatch(int vertexCount, int indexCount, int texture, int texture2, bool screenSpace, Effect effect,
            EffectParameter modelView, EffectParameter projScaleShift,
            Vector2 offsetAndFlipScaled, Vector2 offsetCameraWorld, Vector2 offsetAndFlipWorld, Vector2 viewSize,
            Matrix camMatrix, Matrix camMatrixScreenSpace, Vector3 ambientLight, EffectParameter lightParameter,
            IntPtr vertPtr, SpriteBatchStats stats)
        {
            if (modelView != null)
                modelView.SetValue(screenSpace ? camMatrixScreenSpace : camMatrix);
            if (projScaleShift != null)
            {
                projScaleShift.SetValue(screenSpace
                    ? new Vector4(offsetAndFlipWorld.X, offsetAndFlipWorld.Y, viewSize.X, viewSize.Y)
                    : new Vector4(offsetAndFlipScaled.X, offsetAndFlipScaled.Y, offsetCameraWorld.X, offsetCameraWorld.Y));
            }
            effect.SetTextures(texture, texture2);

            Flush(indexCount, effect, ambientLight, lightParameter, vertPtr);
            RecordStats(stats, new BatchInfo { VertCount = vertexCount });
        }

        /// <summary>
        /// Fills _lightSortList with the lights that reach the mesh, nearest (relative to the
        /// light's reach) first.
        /// </summary>
        private void PickLights(RenderMesh mesh, List<LightDefinition> lights)
        {
            _lightSortList.Clear();
            for (int i = 0; i < lights.Count; i++)
            {
                LightDefinition light = lights[i];
                if (light == null || light.Radius <= 0f)
                    continue;

                Vector3 position = light.Position;
                float reach = light.Radius + mesh.Radius;
                float distance = Vector2.Distance(new Vector2(position.X, position.Y), mesh.Center);
                if (distance >= reach)
                    continue;

                _lightSortList.Add((int)((1f - distance / reach) * 1000000f), i);
            }
        }

        /// <summary>
        /// Uploads the ambient light and the LIGHT_COUNT active light slots; an empty slot
        /// uploads blankLight, which lights nothing.
        /// </summary>
        private unsafe void ApplyLights(Effect effect, Vector3 ambientLight, EffectParameter lightEffectParameter)
        {
            EffectParameter ambient = effect.GetParameter(AmbientLightParameter);
            if (ambient != null)
                ambient.SetValue(ambientLight);

            if (lightEffectParameter == null)
                return;

            for (int i = 0; i < LIGHT_COUNT; i++)
            {
                LightDefinition light = _activelights[i] ?? blankLight;
                Array.Copy(light.Data, 0, _lightData, i * LIGHT_DATA_FLOAT_COUNT, LIGHT_DATA_FLOAT_COUNT);
            }
            fixed (float* data = _lightData)
            {
                lightEffectParameter.SetValue4(data, LIGHT_COUNT * LIGHT_DATA_VEC4_COUNT);
            }
        }
    }
}
