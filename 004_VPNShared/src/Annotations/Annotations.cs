using System;



namespace VPNShared.Annotations
{
        /// <summary>
        /// Specify the default value of flag property, parameter or return value
        /// for instantiating object
        /// </summary>
        [Flags]
        public enum ImplicitUseKindFlags
        {
                /// <summary>
                /// Property, parameter, return value and type instance supposed to be marked[UsedImplicitly]
                /// </summary>
                Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

                /// <summary>
                /// Property, parameter or return value of subtype supposed to be marked[UsedImplicitly]
                /// </summary>
                Access = 0x1,

                /// <summary>
                /// Property, parameter or return value supposed to be marked[UsedImplicitly]
                /// </summary>
                Assign = 0x2,

                /// <summary>
                /// Type instance supposed to be marked[UsedImplicitly] if default constructor is used
                /// </summary>
                InstantiatedWithFixedConstructorSignature = 0x4,

                /// <summary>
                /// Type instance supposed to be marked[UsedImplicitly] if any constructor is used
                /// </summary>
                InstantiatedNoFixedConstructorSignature = 0x8
        }

        /// <summary>
        /// Specify the default value of target for implicit use flag property, parameter or return value
        /// </summary>
        [Flags]
        public enum ImplicitUseTargetFlags
        {
                /// <summary>Property, parameter or return value supposed to be marked[UsedImplicitly] </summary>
                Default = Itself,

                /// <summary>Property, parameter or return value supposed to be marked[UsedImplicitly] </summary>
                Itself = 0x1,

                /// <summary>All member supposed to be marked[UsedImplicitly]</summary>
                Members = 0x2,

                /// <summary>All member supposed to be marked[UsedImplicitly]</summary>
                WithMembers = Itself | Members
        }
}
