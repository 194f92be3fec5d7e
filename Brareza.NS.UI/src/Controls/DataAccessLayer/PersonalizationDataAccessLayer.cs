/*
 * Declares the abstract data-access contract for saving a list of user personalization settings in
 * one call, with the attribute on the method choosing a delimited-list calling convention.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities;
using System.Collections.Generic;
using Brareza.NS.Exceptions;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.UI.Controls.DataAccessLayer
{
    public abstract class PersonalizationDataAccessLayer : DataAccessLayer<PersonalizationDataAccessLayer>
    {
	    [CallingConventionByDelimitedList(10)]
		public abstract void spUserSettingsSet(List<Brareza.NS.UI.personalizationHelper> PesonalizationSettings);
    }
}
