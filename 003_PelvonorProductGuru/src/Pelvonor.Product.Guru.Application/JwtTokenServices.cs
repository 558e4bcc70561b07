/*
 * Keeps a stored record for each issued token in a Cosmos-backed repository and decides at
 * validation time whether a JWT's session is still live. Each record uses its id string as
 * partition key, so point reads pass the id twice. ValidateTokenLifetime reads the record and
 * hands it to IsEnabled, which expires idle records and slides LastUse on active ones. The bulk
 * closing methods and failed validations push a "CloseSession" message with the token id over one
 * shared SignalR connection, which is started on demand.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Azure.Cosmos;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Linq.Expressions;
using System.Security.Claims;
using LORVELOR.Guru.Framework.Base.CloudProviders.MicrosoftAzure.DataBases.CosmosDB;
using Pelvonor.Product.Guru.Domain;


namespace Pelvonor.Product.Guru.Application
{
    public class JwtTokenServices : IJwtTokenServices
    {
        private readonly HubConnection _hubContext;
        private readonly ICosmosDbService<TokenInformation> _tokenRepository;

        public JwtTokenServices(ICosmosDbService<TokenInformation> tokenRepository, HubConnection hubContext)
        {
            _tokenRepository = tokenRepository;
            _hubContext = hubContext;
        }

        public async Task<TokenInformation> Create(TokenInformation tokenInformation)
        {
            // Partition key equals the id string, which is what the point read in
            // ValidateTokenLifetime relies on.
            tokenInformation.PartitionKey = tokenInformation.Id.ToString();
            tokenInformation.CreatedAt = DateTime.UtcNow;
            tokenInformation.ChangedAt = DateTime.UtcNow;
            tokenInformation.LastUse = DateTime.UtcNow;
            // Lowercased so the email filters in ExpiredByUserAndTenant and GetByEmail, which
            // lowercase their argument, find this record.
            tokenInformation.Email = tokenInformation.Email.ToLower();

            ItemResponse<TokenInformation> response = await _tokenRepository.CreateItemAsync(tokenInformation);

            // The repository response is returned through its implicit conversion to the stored
            // resource.
            return response;
        }

        /// <summary>
        /// Flags the matching record closed and refreshes its timestamps; returns null when no
        /// record matches, and sends no hub message.
        /// </summary>
        public async Task<TokenInformation> CloseSession(Guid tokenId)
        {
            var token = await _tokenRepository.FirstOrDefaultAsync(x => x.Id == tokenId && x.PartitionKey == x.Id.ToString());
            if (token != null)
            {
                token.SessionClosed = true;
                token.ChangedAt = DateTime.UtcNow;
                token.LastUse = DateTime.UtcNow;
                return await _tokenRepository.UpsertItemAsync(token);
            }

            return token;
        }

        /// <summary>
        /// Closes every open, unexpired session of the user in the tenant, compared as the string
        /// form of the Guid. Each record is upserted and then announced to the hub, one at a time.
        /// </summary>
        public async Task ExpiredByUserAndTenant(string email, Guid tenatId)
        {
            var tokenToExpired = await _tokenRepository.GetItemsAsync(x => x.Email == email.ToLower() && x.Tenant == tenatId.ToString() && x.Expired == false && x.SessionClosed == false);
            foreach (var record in tokenToExpired)
            {
                record.SessionClosed = true;
                record.ChangedAt = DateTime.UtcNow;
                var tokenUpdated = await _tokenRepository.UpsertItemAsync(record);
                await SendMessageToHub(record.Id);
            }          
        }

        /// <summary>
        /// Returns false for non-JWT tokens and for tokens outside their own ValidFrom/ValidTo
        /// window. Anonymous tokens pass without touching the store. Every other token needs a
        /// stored record that IsEnabled accepts.
        /// </summary>
        public async Task<bool> ValidateTokenLifetime(DateTime? notBefore, DateTime? expires, SecurityToken securityToken, TokenValidationParameters validationParameters)
        {
            if (securityToken is not JwtSecurityToken jwtToken)
            {
                return false;
            }

            // The id is parsed before the window check, so a token without this claim, or with a
            // non-GUID value, throws here instead of returning false.
            var tokenId = Guid.Parse(jwtToken.Claims.FirstOrDefault(x => x.Type == "JWT ID").Value);

            if (jwtToken.ValidFrom <= DateTime.UtcNow && jwtToken.ValidTo >= DateTime.UtcNow)
            {
                var isAnonymous = jwtToken.Claims.FirstOrDefault(x => x.Type == "Anonymous");
                if (isAnonymous != null && Convert.ToBoolean(isAnonymous.Value))
                {
                    if (Convert.ToBoolean(isAnonymous.Value)) return true;
                }
                var session = await _tokenRepository.GetItemAsync(tokenId, tokenId.ToString());
                if (session == null)
                {
                    return false;
                }

                var isSessionEnable = await IsEnabled(session);
                if (!isSessionEnable)
                {
                    // The record exists but is closed or expired, so connected clients are told to
                    // end that session.
                    await SendMessageToHub(tokenId);
                }
                
                return isSessionEnable;
            }
            return false;
        }

        /// <summary>
        /// Sweeps sessions unused for more than 30 minutes and marks them expired, notifying the
        /// hub for each. Example: LastUse 10:00 and a run at 10:31 give a limit of 10:01, so the
        /// record is expired.
        /// </summary>
        public async Task AutoCloseExpiredSession()
        {
            var dateLimit = DateTime.UtcNow.AddMinutes(-30);
            var expiredToken = await _tokenRepository.GetItemsAsync(x => !x.Expired && !x.SessionClosed && x.LastUse < dateLimit);
            foreach (var token in expiredToken)
            {
                token.Expired = true;
                token.SessionClosed = false;
                token.ChangedAt = DateTime.UtcNow;
                var tokenUpdated = await _tokenRepository.UpsertItemAsync(token);
                await SendMessageToHub(token.Id);
            }
        }

        public async Task<List<TokenInformation>> GetByEmail(string email)
        {
            var tokenByEmail = await _tokenRepository.GetItemsAsync(x => x.Email == email.ToLower());
            return tokenByEmail;
        }

        /// <summary>
        /// Closed or expired records fail without a write. A record idle over 15 minutes, or
        /// outside its stored validity window, is marked expired and saved; a failed save still
        /// returns false. Otherwise LastUse slides forward, written at most once a minute. Example:
        /// LastUse 10:00 gives no write at 10:00:30, an update at 10:02 and expiry at 10:16.
        /// </summary>
        private async Task<bool> IsEnabled(TokenInformation token)
        {
            if (token.SessionClosed || token.Expired)
            {
                return false;
            }

            if (DateTime.UtcNow.Subtract(token.LastUse).TotalMinutes > 15 ||
                token.ValidFrom > DateTime.UtcNow ||
                token.ValidTo < DateTime.UtcNow)
            {
                token.Expired = true;
                token.ChangedAt = DateTime.UtcNow;
                try
                {
                    await _tokenRepository.UpsertItemAsync(token);
                }
                catch (Exception ex)
                {
                   
                }
                
                return false;
            }

            if (DateTime.UtcNow.Subtract(token.LastUse).TotalMinutes > 1)
            {
                token.LastUse = DateTime.UtcNow;
                token.ChangedAt = DateTime.UtcNow;
                try
                {
                    await _tokenRepository.UpsertItemAsync(token);
                }
                catch (Exception ex)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Starts the shared connection only when it is not connected, then invokes the hub method
        /// "CloseSession" with the id as a string.
        /// </summary>
        private async Task SendMessageToHub(Guid tokenId)
        {
            if (_hubContext.State != HubConnectionState.Connected)
            {
                await _hubContext.StartAsync();
            }

            await _hubContext.SendAsync("CloseSession", tokenId.ToString());
        }

    }
}
