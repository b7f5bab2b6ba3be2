/*
 * Stores and reads CCTV upload requests and their status updates. Most calls come as sync and
 * async pairs returning a Response. Every call keyed by request id also takes the request type,
 * except DeleteUploadRequest.
 */
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.Domain.Cctv;

namespace Prireto.Transitware.DataAccess.Interfaces;

public interface ICctvUploadRequestDataServices
{
    Response<CctvUploadRequest> SaveUploadRequest(CctvUploadRequest uploadRequest);
    Task<Response<CctvUploadRequest>> SaveUploadRequestAsync(CctvUploadRequest uploadRequest);
    /// <summary>
    /// Takes only the update and the request type, since the update itself carries the request id.
    /// </summary>
    Response<bool> SaveUploadRequestUpdate(CctvUploadRequestUpdate uploadRequestUpdate, CctvUploadRequestType uploadRequestType);
    Task<Response<bool>> SaveUploadRequestUpdateAsync(CctvUploadRequestUpdate uploadRequestUpdate, CctvUploadRequestType uploadRequestType);
    Response<bool> DeleteUploadRequest(string requestId);
    Task<Response<bool>> DeleteUploadRequestAsync(string requestId);
    Response<IList<CctvUploadRequest>> LoadOutstandingRequests(int total);
    Task<Response<IList<CctvUploadRequest>>> LoadOutstandingRequestsAsync(int total);
    /// <summary>
    /// Takes no filter or type, unlike the by-request load below.
    /// </summary>
    Response<IList<CctvUploadRequest>> LoadRequestHistory();
    Task<Response<IList<CctvUploadRequest>>> LoadRequestHistoryAsync();
    Response<CctvUploadRequest> LoadRequestHistoryByRequest(string requestId, CctvUploadRequestType requestType);
    Task<Response<CctvUploadRequest>> LoadRequestHistoryByRequestAsync(string requestId, CctvUploadRequestType requestType);
    /// <summary>
    /// Has no async form.
    /// </summary>
    Response<IList<CctvUploadRequestUpdate>> LoadRequestUpdates(string requestId, CctvUploadRequestType uploadRequestType);
    Response<CctvUploadRequest> GetLatestRequest(string requestId, CctvUploadRequestType uploadRequestType);
    Task<Response<CctvUploadRequest>> GetLatestRequestAsync(string requestId, CctvUploadRequestType uploadRequestType);
}
