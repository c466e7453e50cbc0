/*
 * Serves as the base for HTML report builders, each bound to one AlignmentReport type through its
 * type parameter. It gives subclasses a shared page head and a set of HTML fragments for
 * alignment, profile, section, summary, surface point annotation, information, date and footer
 * parts, all taken from string resource classes. Subclasses combine these pieces in GetHtmlReport,
 * the one member they must supply.
 */
using Autodesk.Civil.DatabaseServices;

namespace SyroVel.Core.Catalogs.HtmlReports.Base
{
	/// <summary>
	/// Catalog Alignment, Profile and/or Section text resource.
	/// </summary>
	public abstract class BaseReportHtmlCatalogM<TTAlignmentReport> where TTAlignmentReport : AlignmentReport
	{
		#region Properties
		/// <summary>
		/// As a static field of a generic class, the head is read once for each closed type, such
		/// as one per AlignmentReport subtype, when that type is first used. The fragment
		/// properties below are instead read from the resources on every access.
		/// </summary>
		protected static readonly string ReportHtmlHead = ReportHtmlHeadResources.ReportHtmlHead_html;

		#region ProtectedProperties
		protected string AlignmentHTMLFragment => StringFragmentHtmlResources.AlignmentReportHtmlFragment_html;

		protected string AlignmentStartStationHTMLFragment => StringFragmentHtmlResources.AlignmentReportStartStationHtmlFragment_html;

		protected string AlignmentEndStationHTMLFragment => StringFragmentHtmlResources.AlignmentReportEndStationHtmlFragment_html;

		protected string ProfileHTMLFragment => StringFragmentHtmlResources.ProfileReportHtmlFragment_html;

		protected string ProfileVerticalGeometryHTMLFragment => StringFragmentHtmlResources.ProfileReportVerticalGeometryHtmlFragment_html;

		protected string ProfileVEPointsHTMLFragment => StringFragmentHtmlResources.ProfileReportVPointsHtmlFragment_html;

		protected string SurfacePointsAnnotationHTMLFragment => StringFragmentHtmlResources.SurfacePointsAnnotationHtmlFragment_html;

		protected string SectionHTMLFragment => StringFragmentHtmlResources.SectionReportHtmlFragment_html;

		protected string SectionOverallHTMLFragment => StringFragmentHtmlResources.SectionReportOverallHtmlFragment_html;

		protected string ReportHTMLSummaryFragment => StringFragmentHtmlResources.SummaryReportHtmlFragment_html;

		protected string ReportHTMLSummaryRowAlignmentFragment => StringFragmentHtmlResources.SummaryReportHtmlRowAlignmentFragment_html;

		protected string ReportHTMLSummaryRowProfileFragment => StringFragmentHtmlResources.SummaryReportHtmlRowProfileFragment_html;

		protected string ReportHTMLSummaryRowOverallProfilesFragment => StringFragmentHtmlResources.SummaryReportHtmlRowOverallProfilesFragment_html;

		protected string ReportHTMLSummaryRowSectionsFragment => StringFragmentHtmlResources.SummaryReportHtmlRowSectionsFragment_html;

		protected string MoreInformationSectionFragment => StringFragmentHtmlResources.MoreInformationSectionFragment_html;

		protected string DateUpdateTimeSectionFragment => StringFragmentHtmlResources.DateUpdateTimeSectionFragment_html;

		protected string FooterSectionFragment => StringFragmentHtmlResources.FooterSectionFragment_html;

		#endregion ProtectedProperties
		#endregion Properties

		#region Methods
		/// <summary>
		/// The return type allows null, and culture is null when the caller passes none; what
		/// either means for formatting is left to each subclass.
		/// </summary>
		public abstract string? GetHtmlReport(TTAlignmentReport alignmentReport, IFormatProvider culture = null);
		#endregion
	}
}
