/*
 * Protobuf message for one node of a build hierarchy, linked to its parent through the Parent
 * Guid. It can be filled field by field, copied from any IBuildHierarchy, or built from explicit
 * values given in the same order as wire tags 1 to 6.
 */
using System;

// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    public class BuildHierarchy : IBuildHierarchy
    {
        public BuildHierarchy()
        {
        }

        public BuildHierarchy(IBuildHierarchy buildHierarchy)
        {
            SSGuid = buildHierarchy.SSGuid;
            Parent = buildHierarchy.Parent;
            Abilities = buildHierarchy.Abilities;
            SubAbilities = buildHierarchy.SubAbilities;
            Name = buildHierarchy.Name;
            // The encoded specialization array is assigned by reference, so the copy and its
            // source share one byte array and a change to either shows in both.
            EncodedSpecialization = buildHierarchy.EncodedSpecialization;
        }

        public BuildHierarchy(Guid guidRef, Guid parentRef, BuildHierarchyAbility abilities, BuildHierarchyAbility subAbilities, string name, byte[] encodedData)
        {
            SSGuid = guidRef;
            Parent = parentRef;
            Abilities = abilities;
            SubAbilities = subAbilities;
            Name = name;
            EncodedSpecialization = encodedData;
        }

        [ProtoMember(1)]
        public Guid SSGuid { get; set; }

        [ProtoMember(2)]
        public Guid Parent { get; set; }

        [ProtoMember(3)]
        public BuildHierarchyAbility Abilities { get; set; }

        [ProtoMember(4)]
        public BuildHierarchyAbility SubAbilities { get; set; }

        [ProtoMember(5)]
        public string Name { get; set; }

        [ProtoMember(6)]
        public byte[] EncodedSpecialization { get; set; }

    }
}
