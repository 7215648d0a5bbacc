// Stand-in for EntityDataSource (not in Mono, not served by any registry): reads the entity set's table
// through the connection string and provider given to it, filtered by Where (it.X = @X) with WhereParameters.
using System.Web.UI.WebControls;

namespace Microsoft.AspNet.EntityDataSource
{
    public class EntityDataSource : SqlDataSource
    {
        private string entitySetName, where;

        public EntityDataSource()
        {
            //Mono's SqlDataSourceView loads the parameters' view state only into a collection already made
            SelectParameters.Clear();
        }

        public string EntitySetName { get { return entitySetName; } set { entitySetName = value; SelectCommand = "SELECT * FROM " + value; } }

        /// <summary>
        /// Where becomes plain SQL after dropping "it.", whereas the real control parses Entity
        /// SQL.
        /// </summary>
        public string Where { get { return where; } set { where = value; SelectCommand = "SELECT * FROM " + entitySetName + " WHERE " + value.Replace("it.", ""); } }

        public ParameterCollection WhereParameters { get { return SelectParameters; } }
    }
}
