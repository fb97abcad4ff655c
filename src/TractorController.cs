/*
 * Drives a tractor model each frame by spinning its wheels from a linear velocity and steering the
 * front wheels and axle, and switches groups of particle sprayers on or off. OnCreate searches the
 * entity tree by tag name for the wheel and axle entities and collects sprayer entities whose
 * names start with "Point", sorted by name. OnUpdate turns the velocity into accumulated wheel
 * angles and writes them into the local transforms. ValidateNumberOfSections must succeed before
 * SetSection has any effect, because it stores the count that SetSection uses to split the
 * sprayers into equal groups.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Arch.Relationships;
using System.Diagnostics;
using System.Numerics;
using SolribexEngine;
using SolribexEngine.Components;
using SolribexEngine.Util;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{
    internal sealed class TractorController : Behaviour
    {
        /// <summary>
        /// Wheel radii turn linear velocity into angular speed, so the larger rear wheels spin more
        /// slowly than the front ones at the same velocity.
        /// </summary>
        private float radiusF = 1.435f;
        private float radiusT = 1.945f;

        private Entity? rodasFrontais;
        private Entity? rodasTraseiras;
        private Entity? eixo;

        private float velocity = 0.0f;
        private float angleF = 0.0f;
        private float angleT = 0.0f;
        private float axisAngle = 0.0f;

        /// <summary>
        /// Every entry divides 18 evenly, so each section covers a whole, equal run of sprayers.
        /// </summary>
        private int[] numberOfSections = [1, 2, 3, 6, 9, 18];
        private List<Entity> sprayers = new();
        /// <summary>
        /// Zero means no count has been accepted, and SetSection then does nothing.
        /// </summary>
        int currentSectionCount = 0;

        public override void OnCreate()
        {
            PrintEntityTree(entity);
            rodasFrontais = FindChildEntity(entity, "Rodas frontais");
            rodasTraseiras = FindChildEntity(entity, "Rodas traseiras");
            // Sorting by name fixes the order that SetSection's index ranges refer to; it is
            // string order, so "Point10" sorts before "Point2".
            sprayers = Scene.CurrentScene.FindEntitiesStartsWith(entity, "Point").OrderBy(f => f.Get<TagComponent>().Name).ToList();
            for (int i = 0; i < sprayers.Count; i++)
            {
                Entity e = sprayers[i];
                Debug.WriteLine(e.Get<TagComponent>().Name);
            }

            eixo = FindChildEntity(entity, "Eixo");
        }

        public override void OnUpdate()
        {
            // For example, velocity 2, radiusF 1.435 and DeltaTime 0.016 subtract about 0.0223
            // radians per frame.
            angleF -= velocity / radiusF * Time.DeltaTime;
            angleT -= velocity / radiusT * Time.DeltaTime;

            if (rodasFrontais.HasValue)
            {
                Entity e = rodasFrontais.Value;
                ref TransformComponent rt = ref e.Get<TransformComponent>();

                // The front wheels combine the steering yaw with their spin, while the rear wheels
                // below only spin.
                rt.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(axisAngle, angleF, 0.0f);
            }

            if (rodasTraseiras.HasValue)
            {
                Entity e = rodasTraseiras.Value;
                ref TransformComponent rt = ref e.Get<TransformComponent>();

                rt.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(0.0f, angleT, 0.0f);
            }

            if (eixo.HasValue)
            {
                Entity e = eixo.Value;
                ref TransformComponent rt = ref e.Get<TransformComponent>();

                rt.localTransform.Rotation = Quaternion.CreateFromYawPitchRoll(axisAngle, 0.0f, 0.0f);
            }
        }

        public void SetVelocity(float velocity)
        {
            this.velocity = velocity;
        }

        public void SetAngleAxis(float axisAngle)
        {
            this.axisAngle = axisAngle;
        }

        /// <summary>
        /// A rejected count resets the stored count to zero, which turns SetSection into a no-op
        /// until a valid count is given.
        /// </summary>
        public bool ValidateNumberOfSections(int sectionCount)
        {
            bool contains = numberOfSections.Contains(sectionCount);
            if (contains == true)
            {
                currentSectionCount = sectionCount;
                return true;
            }
            else
            {
                currentSectionCount = 0;
                return false;
            }
        }

        public void SetSection(int number, bool enable)
        {
            if (currentSectionCount == 0 || sprayers.Count == 0)
                return;

            // For example, a count of 6 gives 3 sprayers per section, so section 2 covers indices
            // 6 to 8. The section number must lie between 0 and the count minus 1, and at least 18
            // sprayers must exist, or the indexing goes out of range.
            int sectionAmount = 18 / currentSectionCount;
            int start = (number * sectionAmount);
            int end = start + sectionAmount;
            for (int i = start; i < end; i++)
            {
                Entity e = sprayers[i];
                // Taking the component by ref writes Running into the stored component itself.
                ref EmitterComponent emitter = ref e.Get<EmitterComponent>();
                emitter.Running = enable;
            }
        }

        /// <summary>
        /// Depth-first search that returns the first entity, in child order, whose tag matches,
        /// including the root itself, or null if none matches.
        /// </summary>
        private Entity? FindChildEntity(Entity root, string name)
        {
            TagComponent tag = root.Get<TagComponent>();

            if (tag.Name == name)
                return root;

            if (root.HasRelationship<ParentOf>())
            {
                ref Relationship<ParentOf> parents = ref root.GetRelationships<ParentOf>();
                SortedListEnumerator<ParentOf> pe = parents.GetEnumerator();

                while (pe.MoveNext() == true)
                {
                    KeyValuePair<Entity, ParentOf> pair = pe.Current;
                    Entity? child = FindChildEntity(pair.Key, name);
                    if (child != null)
                        return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes each tag name depth-first, one per line, with a null name written as an empty
        /// line.
        /// </summary>
        private void PrintEntityTree(Entity root)
        {
            TagComponent tag = root.Get<TagComponent>();
            Debug.WriteLine(tag.Name ?? "");

            if (root.HasRelationship<ParentOf>() == true)
            {
                ref Relationship<ParentOf> parents = ref root.GetRelationships<ParentOf>();
                SortedListEnumerator<ParentOf> pe = parents.GetEnumerator();

                while (pe.MoveNext() == true)
                {
                    KeyValuePair<Entity, ParentOf> pair = pe.Current;
                    PrintEntityTree(pair.Key);
                }
            }
        }
    }
}
