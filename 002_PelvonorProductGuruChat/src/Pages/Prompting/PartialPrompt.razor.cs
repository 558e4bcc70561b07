/*
 * Loads and saves the page's system and master prompt-engineering records and keeps the shared
 * prompt state services and the master prompt editor in sync. On start it fetches the partial
 * prompts into PartialPromptState, then LoadContent picks the System and Master records from the
 * API, stores them through UpdateState and fills the editor. Saving writes both records back:
 * records that already have an Id are updated, and records without one are built and then created.
 * Afterwards LoadContent runs again so the state matches the server.
 */
using Ganss.Xss;
using Microsoft.AspNetCore.Components;
using Pelvonor.Product.Guru.Chat.ApiServices;
using Pelvonor.Product.Guru.Chat.Auth;
using Pelvonor.Product.Guru.Chat.Models.Component;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.Components;
using Pelvonor.Product.Guru.Chat.Pages.Prompting.Modals;
using Pelvonor.Product.Guru.Chat.Shared.Component;
using Pelvonor.Product.Guru.Chat.StateServices;
using Pelvonor.Product.Guru.Domain;
using MudBlazor;
using Severity = MudBlazor.Severity;

namespace Pelvonor.Product.Guru.Chat.Pages.Prompting
{

    public partial class PartialPrompt
    {
        [Inject]
        private ISnackbar Snackbar { get; set; }

        [Inject]
        private ClaimsChecker ClaimsChecker { get; set; }

        /// <summary>
        /// Editor holding the master prompt. LoadContent and SavePromptEngineering both go through
        /// its Instance, so it must be attached before either of them runs.
        /// </summary>
        private PromptEngineeringTextEditor masterPrompt;


        /// <summary>
        /// True only while the partial-prompt list is fetched. It is cleared before the
        /// prompt-engineering content loads.
        /// </summary>
        private bool _loading;

        private ModalAddPartialPrompt _modalAddPartialPrompt { get; set; }
        private ModalUpdatePartialPrompt _modalUpdatePartialPrompt { get; set; }
        
        private PartialPromptsTable _partialPromptsTable { get; set; }


        protected override async Task OnInitializedAsync()
        {

            _loading = true;

            List<Domain.PartialPrompt> partialPrompts = await _partialPromptApi.GetAll();

            PartialPromptState.StateValue = partialPrompts.ToList();

            _loading = false;

            await LoadContent();

            await InvokeAsync(StateHasChanged);

        }

        protected override void OnAfterRender(bool firstRender)
        {
            
        }
        
        /// <summary>
        /// Public reload hook. It rereads the prompt-engineering records into state and the editor,
        /// then rerenders.
        /// </summary>
        public async Task Update()
        {
            await LoadContent();
            await InvokeAsync(StateHasChanged);
        }

        public async Task LoadContent()
        {
            List<PromptEngineering> promptEngineerings = await PromptEngineeringApiServices.GetAll();
            try
            {
                
           
                // A null or empty list skips this block, and the editor is cleared below.
                if (promptEngineerings!=null && promptEngineerings.Any())
                {
                    // If there is no System record, an empty PromptEngineering is passed instead.
                    // UpdateState only assigns state when the record's Type matches the System or
                    // Master case.
                    await UpdateState(promptEngineerings.FirstOrDefault(x => x.Type == (int)PromptsEngineeringTypes.System) ?? new PromptEngineering());

                    PromptEngineering promptEngineering =
                        promptEngineerings.FirstOrDefault(x => x.Type == (int)PromptsEngineeringTypes.Master);
                    if (promptEngineering != null)
                    {
                        await UpdateState(promptEngineering);
                    }
                    else
                    {
                        // A missing Master record resets the state to a blank object with an empty
                        // Id. The next save then takes the create path instead of the update path.
                        MasterPromptStateService.MasterPrompt = new PromptEngineering();
                    }

                    await masterPrompt.Instance.LoadHTMLContent(MasterPromptStateService.MasterPrompt.MasterPrompt);

                    return;
                }

                await masterPrompt.Instance.LoadHTMLContent("");
            }
            catch (Exception e)
            {
                await masterPrompt.Instance.LoadHTMLContent("");
            }
        }

              
        
        private async Task SavePromptEngineering()
        {
            var sanitizer = new HtmlSanitizer();
            string masterContent ="";

            // The system text is read from state, not from an editor, and is not sanitized. Only
            // the master content passes through HtmlSanitizer.
            var systemUpdated = await HandlePromptEngineeringUpdate(SystemPromptStateService.SystemPrompt, (int)PromptsEngineeringTypes.System, SystemPromptStateService.SystemPrompt.SystemPrompt);

            masterContent = await masterPrompt.Instance.GetText();
            masterContent = sanitizer.Sanitize(masterContent);

            var masterUpdated = await HandlePromptEngineeringUpdate(MasterPromptStateService.MasterPrompt, (int)PromptsEngineeringTypes.Master, masterContent);

          

            // Item1 false means the record had no Id. Item2 is then a new prompt that has not been
            // saved yet.
            if (!systemUpdated.Item1)
            {
                await PromptEngineeringApiServices.Create(systemUpdated.Item2);
            }

            if (!masterUpdated.Item1)
            {
                await PromptEngineeringApiServices.Create(masterUpdated.Item2);
            }

            // Create results are not written into state. Reloading picks up the new records and
            // their Ids; without it, a later save would take the create path again.
            await LoadContent();
            await InvokeAsync(StateHasChanged);


           
            // Removes earlier messages so only this confirmation shows.
            Snackbar.Clear();
            Snackbar.Configuration.PositionClass = "mud-snackbar-location-top-end";
            Snackbar.Add("Saved", Severity.Normal);
        }



        /// <summary>
        /// Returns (true, server result) after updating an existing record, or (false, unsaved
        /// prompt). promptType is used only for new records. Example: an empty Id with the Master
        /// type gives a prompt stamped with the user's country, tenant and email, with MasterPrompt
        /// set to the content, returned with false.
        /// </summary>
        private async Task<Tuple<bool, PromptEngineering>> HandlePromptEngineeringUpdate(PromptEngineering existingPrompt, int promptType, string content)
        {
            if (existingPrompt.Id != Guid.Empty)
            {
                existingPrompt= await UpdatePromptText(existingPrompt, content);

                var resultEdit = await PromptEngineeringApiServices.Update(existingPrompt);
                await UpdateState(resultEdit);
                return Tuple.Create(true, resultEdit);
            }

            var newPrompt = new PromptEngineering
            {
                Country = AuthStateServices.GetAuthenticatedUser().CurrentCountry,
                TenantId = AuthStateServices.GetAuthenticatedUser().CurrentTenantId,
                UserName = AuthStateServices.GetAuthenticatedUser().Email,
                Type = promptType
            };

            newPrompt=  await UpdatePromptText(newPrompt, content);

            return Tuple.Create(false, newPrompt);
        }


        /// <summary>
        /// Routes a record into the state service matching its Type and ignores any other type. It
        /// completes synchronously despite being async.
        /// </summary>
        private async Task UpdateState(PromptEngineering promptEngineering)
        {
            switch (promptEngineering.Type)
            {
                case ((int)PromptsEngineeringTypes.System):
                    SystemPromptStateService.SystemPrompt = promptEngineering;
                    break;
                case ((int)PromptsEngineeringTypes.Master):
                    MasterPromptStateService.MasterPrompt = promptEngineering;
                    break;
            }
        }

        /// <summary>
        /// Writes the content into the field matching the record's Type and returns the same
        /// instance. Other types come back unchanged.
        /// </summary>
        private async Task<PromptEngineering> UpdatePromptText(PromptEngineering promptEngineering, string content)
        {
            switch (promptEngineering.Type)
            {
                case ((int)PromptsEngineeringTypes.System):
                    promptEngineering.SystemPrompt = content;
                    break;
                case ((int)PromptsEngineeringTypes.Master):
                    promptEngineering.MasterPrompt = content;
                    break;
            }
            return promptEngineering;
        }
    }
}
