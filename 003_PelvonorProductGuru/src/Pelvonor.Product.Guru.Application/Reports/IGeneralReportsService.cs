/*
 * Contract for generating general reports on prompt data and feedback, plus a hub report.
 */
namespace Pelvonor.Product.Guru.Application.Reports;

public interface IGeneralReportsService
{

    Task GeneratePromptDataGeneralReport(string email, string botName);
    Task GenerateFeedbackGeneralReport();
    Task GenerateSpecificChampHubReport();
}
