using System.Linq;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;
using Xunit;

namespace JalvadorSharedLibrary.Tests
{
    /// <summary>
    /// A UI setup file's conditions, loaded as the builders load them and grouped as their
    /// dependencies group them: (and-runs) joined by or.
    /// </summary>
    public class UIBuilderConditionsTests
    {
        [Fact]
        public void LoadedConditionsAreGroupedIntoAndRunsJoinedByOr()
        {
            const string xml =
                "<UISetupConfiguration Version='2'><Conditions>" +
                "<ConditionsGroup Key='Enable'><Conditions>" +
                "<Condition ObjectId='A' /><Condition ObjectId='B' LogicalOperator='And' />" +
                "<Condition ObjectId='C' LogicalOperator='Or' /><Condition ObjectId='D' LogicalOperator='And' />" +
                "</Conditions></ConditionsGroup>" +
                "<ConditionsGroup Key='AndFirst'><Conditions>" +
                "<Condition ObjectId='E' LogicalOperator='And' /><Condition ObjectId='F' LogicalOperator='And' />" +
                "</Conditions></ConditionsGroup>" +
                "</Conditions></UISetupConfiguration>";

            var configuration = UISetupConfigurationLoader.GetUISetupConfiguration<UISetupConfiguration>(xml, null);

            var groups = UIBuilderConditionsHelper.GroupConditions(configuration.GetConditions("Enable").Conditions);
            Assert.Equal(new[] { "A B", "C D" }, groups.Select(g => string.Join(" ", g.Select(c => c.ObjectId))));

            // an And with no group before it opens the first group
            groups = UIBuilderConditionsHelper.GroupConditions(configuration.GetConditions("AndFirst").Conditions);
            Assert.Equal(new[] { "E F" }, groups.Select(g => string.Join(" ", g.Select(c => c.ObjectId))));
        }
    }
}
