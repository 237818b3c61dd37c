/*
 * Holds one titled group of parameter ids: a basic list and an optional advanced list, kept as the
 * references passed in.
 */
using System.Collections.Generic;
using LORVINOR.VsxDriver;
using JALTETOR.Model.Api;

namespace JALTETOR.Model.Models.Parameter
{
    public class ParameterGroupModel
    {
        public ParameterGroupModel(string titleKey, List<ParameterId> basicParameters,
            List<ParameterId> advancedParameters = null)
        {
            TitleKey = titleKey;
            BasicParameters = basicParameters;
            // Stays null when the caller omits the advanced list, so readers must check it.
            AdvancedParameters = advancedParameters;
        }

        public List<ParameterId> AdvancedParameters { get; }

        public List<ParameterId> BasicParameters { get; }

        public string TitleKey { get; }
    }
}
