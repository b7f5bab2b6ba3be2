/*
 * Stores and reads CCTV upload requests, their file rows and their status updates in a PostgreSQL
 * database through Entity Framework Core, with each operation offered in a synchronous and an
 * asynchronous form that mirror each other. Every method opens its own data context from the
 * injected factory and disposes it on return, so no tracked state is shared between calls. A
 * request is keyed by its request id together with its upload type, which is stored as the enum
 * member's name, and saves and status updates look up that pair first. Status updates are appended
 * as history rows. A request counts as outstanding until one of its updates marks it Complete,
 * Failed or Rejected. Most failures are logged and turned into an Error response instead of being
 * thrown.
 */
using System.Diagnostics;
using Prireto.Common.Core;
using Prireto.Transitware.DataAccess.Domain.Cctv;
using Prireto.Transitware.DataAccess.Interfaces;
using Prireto.Transitware.DataAccess.PostgreSQL.Extensions;
using Prireto.Transitware.DataAccess.PostgreSQL.Interfaces;
using Prireto.Transitware.Domain.Cctv;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Prireto.Transitware.DataAccess.PostgreSQL.Services;

public class CctvUploadRequestDataServices: ICctvUploadRequestDataServices
{
	
	#region local property

	/// <summary>
	/// Creates a fresh data context for each method call. The calling method's name is passed as
	/// the argument, and the context is disposed when that method returns.
	/// </summary>
	private ICctvUploadRequestDataContextFactory _factory;
	private readonly Microsoft.Extensions.Logging.ILogger<CctvUploadRequestDataServices> _logger;

	#endregion
	
	#region constructor
	
	/// <summary>
	/// The logger is built here from the logger factory, typed to this class so its entries carry
	/// this class as their category.
	/// </summary>
	public CctvUploadRequestDataServices(ICctvUploadRequestDataContextFactory dataContextFactory, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
	{
		_factory = dataContextFactory;
		_logger = loggerFactory.CreateLogger<CctvUploadRequestDataServices>();
	}

	#endregion
	
	#region public methods
	
	/// <summary>
	/// Inserts the request and its files unless a row with the same request id and upload type
	/// already exists. On a duplicate nothing is written and the input is still returned as
	/// Success, so a second call is harmless, but a changed file list on that call is not stored.
	/// Any exception, including a failed commit, yields an Error response.
	/// </summary>
	public Response<CctvUploadRequest> SaveUploadRequest(CctvUploadRequest uploadRequest)
	{
		using var repo = _factory.Create("SaveUploadRequest");
		
		try
		{
			// The type is matched against the enum's ToString() name, so the column holds member
			// names, and renaming an enum member stops older rows from matching.
			var existedItem = repo.UploadRequests.FirstOrDefault(item => string.Equals(item.RequestId, uploadRequest.RequestId) &&
			                                                             string.Equals(item.UploadType, uploadRequest.UploadType.ToString()));
			if (existedItem is null)
			{
				var dto = uploadRequest.ToCctvUploadRequestDto();
				dto.SetKindUtc();

				using var transaction = repo.Database.BeginTransaction();
				repo.UploadRequests.Add(dto);
				// Writing the request first fills dto.Id with the key assigned on insert, which
				// each file row below takes as its parent id.
				repo.SaveChanges();

				// Files are written in a second SaveChanges, in the same transaction, so a failure
				// here stores no request either and a later call with the same key saves it whole.
				foreach (var file in uploadRequest.FileList)
				{
					var fileDto = uploadRequest.ToCctvUploadRequestFileDto(file, dto.Id);
					fileDto.SetKindUtc();

					repo.UploadRequestFiles.Add(fileDto);
				}

				repo.SaveChanges();
				transaction.Commit();
			}

			// Reached both for a fresh insert and for a skipped duplicate, so the caller cannot
			// tell the two apart from the response.
			return Response<CctvUploadRequest>.Success(uploadRequest);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "CctvUploadRequestDataServices -> SaveUploadRequest -> Failed to save item with requestId = [{requestId}]", uploadRequest.RequestId);
			return Response<CctvUploadRequest>.Error("Failed to save upload request");
		}
	}

	/// <summary>
	/// Asynchronous twin of SaveUploadRequest, with the same duplicate check, the same two-step
	/// insert and the same rollback when the transaction is disposed uncommitted.
	/// </summary>
	public async Task<Response<CctvUploadRequest>> SaveUploadRequestAsync(CctvUploadRequest uploadRequest)
	{
		await using var repo = _factory.Create("SaveUploadRequestAsync");
		
		try
		{
			var existedItem = await repo.UploadRequests.FirstOrDefaultAsync(item => string.Equals(item.RequestId, uploadRequest.RequestId) &&
			                                                                        string.Equals(item.UploadType, uploadRequest.UploadType.ToString()));
			
			if (existedItem is null)
			{
				var dto = uploadRequest.ToCctvUploadRequestDto();
				dto.SetKindUtc();

				await using var transaction = await repo.Database.BeginTransactionAsync();
				repo.UploadRequests.Add(dto);
				// Same two-step save in one transaction as the synchronous version: the request id
				// must exist before the file rows reference it.
				await repo.SaveChangesAsync();

				foreach (var file in uploadRequest.FileList)
				{
					var fileDto = uploadRequest.ToCctvUploadRequestFileDto(file, dto.Id);
					fileDto.SetKindUtc();

					repo.UploadRequestFiles.Add(fileDto);
				}

				await repo.SaveChangesAsync();
				await transaction.CommitAsync();
			}

			return Response<CctvUploadRequest>.Success(uploadRequest);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "CctvUploadRequestDataServices -> SaveUploadRequestAsync -> Failed to save item with requestId = [{requestId}]", uploadRequest.RequestId);
			return Response<CctvUploadRequest>.Error("Failed to save upload request");
		}
		
	}
	

	/// <summary>
	/// Appends a status update to the request matching the update's request id and the given type.
	/// A missing request yields an Error. A skipped duplicate status still yields Success(true),
	/// with only an information log to show it.
	/// </summary>
	public Response<bool> SaveUploadRequestUpdate(CctvUploadRequestUpdate uploadRequestUpdate, CctvUploadRequestType uploadRequestType)
	{
		using var repo = _factory.Create("SaveUploadRequestUpdate");
		
		try
		{
			var existedRequest =
				repo.UploadRequests.FirstOrDefault(item => string.Equals(item.RequestId, uploadRequestUpdate.RequestId) &&
				                                           string.Equals(item.UploadType, uploadRequestType.ToString()));

			if (existedRequest is not null)
			{
				// The current status is that of the newest update by CreateDate, or null when the
				// request has no updates yet.
				var currentStatus = repo.UploadRequestUpdates
							.Where(x => x.UploadRequest == existedRequest)
							.OrderByDescending(x => x.CreateDate)
							.FirstOrDefault()
							?.Status;

						// save when there is no status yet, the status changed, or it is an InProgress update
						if (currentStatus is null ||
						    !currentStatus.Equals(uploadRequestUpdate.Status.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
						    currentStatus.Equals(uploadRequestUpdate.Status.ToString()) &&
						    currentStatus.Equals(CctvUploadRequestUpdateType.InProgress.ToString(),
							    StringComparison.InvariantCultureIgnoreCase))
						{
						    // Because && binds tighter than ||, the test reads: no status, or a
						    // different status ignoring case, or the same status when that status
						    // is InProgress. So if the latest is Complete, a new Complete is
						    // skipped, while if the latest is InProgress, each further InProgress
						    // update is stored, keeping every progress report as its own row.
						    var dto = uploadRequestUpdate.ToCctvUploadRequestUpdateDto(existedRequest.Id);
						    dto.SetKindUtc();
						    repo.UploadRequestUpdates.Add(dto);
						    repo.SaveChanges();
						}
						else
						{
						    _logger.LogInformation("SaveUploadRequestUpdate skipped duplicate status for requestId = [{requestId}], uploadType = [{uploadType}], status = [{status}], progress = [{progress}]",
						        uploadRequestUpdate.RequestId, uploadRequestType, uploadRequestUpdate.Status, uploadRequestUpdate.Progress);
						}

				return Response<bool>.Success(true);
			}
						
			// Only an unmatched request id and type pair reaches this Error; database failures go
			// to the catch below instead.
			return Response<bool>.Error($"Can't found request update with requestId = [{uploadRequestUpdate.RequestId}], uploadType = [{uploadRequestType}] ");
			
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "CctvUploadRequestDataServices -> SaveUploadRequestUpdate -> Failed to save item with requestId = [{requestId}], uploadType = [{uploadType}]", uploadRequestUpdate.RequestId, uploadRequestType);
			return Response<bool>.Error("Failed to save upload request update");
		}
	}

	/// <summary>
	/// Asynchronous form of SaveUploadRequestUpdate with the same save rule. Its skip log also
	/// records the latest stored status.
	/// </summary>
	public async Task<Response<bool>> SaveUploadRequestUpdateAsync(CctvUploadRequestUpdate uploadRequestUpdate, CctvUploadRequestType uploadRequestType)
	{
		await using var repo = _factory.Create("SaveUploadRequestUpdateAsync");
		
		try
		{
			var existedRequest = 
				await repo.UploadRequests.FirstOrDefaultAsync(item => string.Equals(item.RequestId, uploadRequestUpdate.RequestId) &&
				                                                      string.Equals(item.UploadType, uploadRequestType.ToString()));

			if (existedRequest is not null)
			{
				// Same newest-by-CreateDate lookup as the synchronous version, so an InProgress
				// latest status with an InProgress update falls into the third clause and is
				// saved.
				var currentStatus = repo.UploadRequestUpdates
					.Where(x => x.UploadRequest == existedRequest)
					.OrderByDescending(x => x.CreateDate)
					.FirstOrDefault()
					?.Status;

				// save when there is no status yet, the status changed, or it is an InProgress update
				if (currentStatus is null ||
				    !currentStatus.Equals(uploadRequestUpdate.Status.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
				    (currentStatus.Equals(uploadRequestUpdate.Status.ToString()) &&
				     currentStatus.Equals(CctvUploadRequestUpdateType.InProgress.ToString(), StringComparison.InvariantCultureIgnoreCase)))
				{
					var dto = uploadRequestUpdate.ToCctvUploadRequestUpdateDto(existedRequest.Id);
					dto.SetKindUtc();
					repo.UploadRequestUpdates.Add(dto);
					await repo.SaveChangesAsync();
				}
				else
				{
					_logger.LogInformation("SaveUploadRequestUpdateAsync skipped duplicate status for requestId = [{requestId}], uploadType = [{uploadType}], status = [{status}], progress = [{progress}]. Latest stored status = [{latestStatus}]",
						uploadRequestUpdate.RequestId, uploadRequestType, uploadRequestUpdate.Status, uploadRequestUpdate.Progress, currentStatus);
				}
				
				return Response<bool>.Success(true);
			}
						
			return Response<bool>.Error($"Can't found request update with requestId = [{uploadRequestUpdate.RequestId}], uploadType = [{uploadRequestType}] ");
			
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "CctvUploadRequestDataServices -> SaveUploadRequestUpdateAsync -> Failed to save item with requestId = [{requestId}], uploadType = [{uploadType}]", uploadRequestUpdate.RequestId, uploadRequestType);
			return Response<bool>.Error("Failed to save upload request update");
		}
	}

	/// <summary>
	/// Removes the first request whose id matches, whatever its upload type. First throws when
	/// there is no match, so an unknown id ends in the catch and returns Error rather than Success.
	/// </summary>
	public Response<bool> DeleteUploadRequest(string requestId)
	{
		using var repo = _factory.Create("DeleteUploadRequest");
		
		try
		{
			// Both child lists are loaded so the context tracks the files and updates together
			// with the request when it is removed. The split query fetches each list in its own
			// SQL statement instead of one joined result.
			var existedRequest = repo.UploadRequests
						.Include(x => x.UpdateList)
						.Include(x => x.FileList)
						.AsSplitQuery()
						.First(x => x.RequestId.Equals(requestId)); 
			
			repo.UploadRequests.Remove(existedRequest);
			
			repo.SaveChanges();
			
			return Response<bool>.Success(true);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "CctvUploadRequestDataServices -> DeleteUploadRequest -> Failed to delete item with requestId = [{requestId}]", requestId);
			return Response<bool>.Error("Failed to delete upload request");
		}
	}

	/// <summary>
	/// Asynchronous form of DeleteUploadRequest with the same id-only match and the same Error on
	/// no match. Only the save is awaited.
	/// </summary>
	public async Task<Response<bool>> DeleteUploadRequestAsync(string requestId)
	{
		await using var repo = _factory.Create("DeleteUploadRequestAsync");
		
		try
		{
			var existedRequest = repo.UploadRequests
						.Include(x => x.UpdateList)
						.Include(x => x.FileList)
						.AsSplitQuery()
						.First(x => x.RequestId.Equals(requestId));

			repo.UploadRequests.Remove(existedRequest);
			
			await repo.SaveChangesAsync();
			
			return Response<bool>.Success(true);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "CctvUploadRequestDataServices -> DeleteUploadRequest -> Failed to delete item with requestId = [{requestId}]", requestId);
			return Response<bool>.Error("Failed to delete upload request");
		}
	}
	

	/// <summary>
	/// Returns up to total requests that have no Complete, Failed or Rejected update, oldest
	/// CreateDate first, with files and updates attached. For example, with five stored requests of
	/// which two have a Complete update, total = 10 gives the other three, and total = 0 gives an
	/// empty list. On failure the Error carries the exception message.
	/// </summary>
	public Response<IList<CctvUploadRequest>> LoadOutstandingRequests(int total)
	{
		using var repo = _factory.Create("LoadOutstandingRequests");
		
		_logger.LogDebug("LoadOutstandingRequests started");

		try
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			// The filter, the order and Take run in SQL. After AsEnumerable, the mapping to the
			// domain type runs in memory on the rows that Take has already limited.
			var items = repo.UploadRequests
						.Include(x => x.FileList)
						.Include(x => x.UpdateList)
						.AsSplitQuery()
						.Where(x => x.UpdateList.Any(u =>
							u.Status == CctvUploadRequestUpdateType.Complete.ToString() ||
							u.Status == CctvUploadRequestUpdateType.Failed.ToString() ||
							u.Status == CctvUploadRequestUpdateType.Rejected.ToString()) == false)
						.OrderBy(x => x.CreateDate)
						.Take(total)
						.AsEnumerable()
						.Select(x => x.ToCctvUploadRequest())
						.ToList();
			
			stopwatch.Stop();

			_logger.LogDebug("LoadOutstandingRequests with total data [{count}] in [{executionTime}] ms", items.Count, stopwatch.ElapsedMilliseconds);
			return Response<IList<CctvUploadRequest>>.Success(items);
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Error on CctvUploadRequestDataServices => LoadOutstandingRequests [{message}]", e.Message);
			return Response<IList<CctvUploadRequest>>.Error(e.Message);
		}
	}

	/// <summary>
	/// Asynchronous form of LoadOutstandingRequests with the same filter, order and limit. The
	/// query itself is materialised with the synchronous ToList.
	/// </summary>
	public async Task<Response<IList<CctvUploadRequest>>> LoadOutstandingRequestsAsync(int total)
	{
		await using var repo = _factory.Create("LoadOutstandingRequestsAsync");
		
		_logger.LogDebug("LoadOutstandingRequestsAsync started");

		try
		{
			var stopwatch = new Stopwatch();
			stopwatch.Start();

			var items = repo.UploadRequests
				.Include(x => x.FileList)
				.Include(x => x.UpdateList)
				.AsSplitQuery()
				.Where(x => x.UpdateList.Any(u =>
					u.Status == CctvUploadRequestUpdateType.Complete.ToString() ||
					u.Status == CctvUploadRequestUpdateType.Failed.ToString() ||
					u.Status == CctvUploadRequestUpdateType.Rejected.ToString()) == false)
				.OrderBy(x => x.CreateDate)
				.Take(total)
				.AsEnumerable()
				.Select(x => x.ToCctvUploadRequest())
				.ToList();
			
			stopwatch.Stop();

			_logger.LogDebug("LoadOutstandingRequestsAsync with total data [{count}] in [{executionTime}] ms", items.Count, stopwatch.ElapsedMilliseconds);
			return Response<IList<CctvUploadRequest>>.Success(items);
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Error on CctvUploadRequestDataServices => LoadOutstandingRequestsAsync [{message}]", e.Message);
			return Response<IList<CctvUploadRequest>>.Error(e.Message);
		}
	}

	/// <summary>
	/// Loads every request with its files and updates, with no filter or limit, so its cost grows
	/// with the table. There is no catch, so a database error reaches the caller as an exception
	/// rather than as an Error response.
	/// </summary>
	public Response<IList<CctvUploadRequest>> LoadRequestHistory()
	{
		_logger.LogDebug("LoadRequestHistory ");
		using var repo = _factory.Create("LoadRequestHistory");
		
		var stopwatch = new Stopwatch();
		stopwatch.Start();

		// The domain mapping sits in the final Select, which EF Core evaluates on the client after
		// reading the rows.
		var items = repo.UploadRequests
					.Include(x => x.FileList)
					.Include(x => x.UpdateList)
					.AsSplitQuery()
					.Select(x => x.ToCctvUploadRequest()).ToList();

		stopwatch.Stop();

		_logger.LogDebug("LoadRequestHistory with total data [{count}] in [{executionTime}] ms", items.Count, stopwatch.ElapsedMilliseconds);
		return Response<IList<CctvUploadRequest>>.Success(items);
	}

	/// <summary>
	/// Asynchronous form of LoadRequestHistory, likewise unfiltered and without a catch.
	/// </summary>
	public async Task<Response<IList<CctvUploadRequest>>> LoadRequestHistoryAsync()
	{
		_logger.LogDebug("LoadRequestHistoryAsync ");
		await using var repo = _factory.Create("LoadRequestHistoryAsync");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var items = await repo.UploadRequests
			.Include(x => x.FileList)
			.Include(x => x.UpdateList)
			.AsSplitQuery()
			.Select(x => x.ToCctvUploadRequest())
			.ToListAsync();

		stopwatch.Stop();

		_logger.LogDebug("LoadRequestHistoryAsync with total data [{count}] in [{executionTime}] ms", items.Count, stopwatch.ElapsedMilliseconds);
		return Response<IList<CctvUploadRequest>>.Success(items);
	}
	
	/// <summary>
	/// Finds one request by id and upload type, with its children. If none is found, it returns an
	/// Error with the text Item is empty. Exceptions are not caught here.
	/// </summary>
	public Response<CctvUploadRequest> LoadRequestHistoryByRequest(string requestId,
		CctvUploadRequestType requestType)
	{
		_logger.LogDebug("LoadRequestHistoryByRequest -> Request ID = [{requestId}], Request Type = [{requestType}] ",
			requestId, requestType);
			
		using var repo = _factory.Create("LoadRequestHistoryByRequest");
		
		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var item = repo.UploadRequests
			.Where(x => x.RequestId.Equals(requestId) && x.UploadType.Equals(requestType.ToString()))
			.Include(x => x.FileList)
			.Include(x => x.UpdateList)
			.AsSplitQuery()
			.Select(x => x.ToCctvUploadRequest())
			.FirstOrDefault();

		stopwatch.Stop();

		_logger.LogDebug("LoadRequestHistoryByRequest with in [{executionTime}] ms", stopwatch.ElapsedMilliseconds);
		return item is null
			? Response<CctvUploadRequest>.Error("Item is empty")
			: Response<CctvUploadRequest>.Success(item);
		
	}

	/// <summary>
	/// Asynchronous form of LoadRequestHistoryByRequest, with the same lookup and the same Error on
	/// no match.
	/// </summary>
	public async Task<Response<CctvUploadRequest>> LoadRequestHistoryByRequestAsync(string requestId,
		CctvUploadRequestType requestType)
	{
		_logger.LogDebug("LoadRequestHistoryByRequestAsync -> Request ID = [{requestId}], Request Type = [{requestType}] ",
			requestId, requestType);

		await using var repo = _factory.Create("LoadRequestHistoryByRequestAsync");
		
		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var item = await repo.UploadRequests
			.Where(x => x.RequestId.Equals(requestId) && x.UploadType.Equals(requestType.ToString()))
			.Include(x => x.FileList)
			.Include(x => x.UpdateList)
			.AsSplitQuery()
			.Select(x => x.ToCctvUploadRequest())
			.FirstOrDefaultAsync();

		stopwatch.Stop();

		_logger.LogDebug("LoadRequestHistoryByRequestAsync with in [{executionTime}] ms", stopwatch.ElapsedMilliseconds);
		return item is null
			? Response<CctvUploadRequest>.Error("Item is empty")
			: Response<CctvUploadRequest>.Success(item);
	}

	/// <summary>
	/// Returns the updates of the request matching id and type, ordered by their Id key rather than
	/// by CreateDate. A missing request is logged at error level and returned as Error. Exceptions
	/// are not caught.
	/// </summary>
	public Response<IList<CctvUploadRequestUpdate>> LoadRequestUpdates(string requestId, CctvUploadRequestType uploadRequestType)
	{
		using var repo = _factory.Create("LoadRequestUpdates");
		
		_logger.LogDebug("CctvUploadRequestDataServices -> LoadRequestUpdates -> RequestId = [{requestId}]. UploadRequestType = [{uploadRequestType}]",
			requestId, uploadRequestType);
		
		var stopwatch = new Stopwatch();
		stopwatch.Start();
		
		// The id filter is applied in Where and the type in FirstOrDefault, and EF Core translates
		// both into the conditions of the same SQL query.
		var item = repo.UploadRequests
			.Where(x => string.Equals(x.RequestId, requestId))
			.Include(x => x.FileList)
			.Include(x => x.UpdateList)
			.AsSplitQuery()
			.FirstOrDefault(x => string.Equals(x.UploadType, uploadRequestType.ToString()));

		if (item is not null)
		{
			var result = item.UpdateList.OrderBy(x => x.Id).Select(dto => dto.ToCctvUploadRequestUpdate())
				.ToList();
			stopwatch.Stop();

			_logger.LogDebug("CctvUploadRequestDataServices -> LoadRequestUpdates -> RequestId = [{requestId}]. UploadRequestType = [{uploadRequestType}] finished in [{executionTime}] ms",
				requestId, uploadRequestType, stopwatch.ElapsedMilliseconds);
			
			return Response<IList<CctvUploadRequestUpdate>>.Success(result);
		}
			
		_logger.LogError("CctvUploadRequestDataServices -> LoadRequestUpdates -> Failed to find request updates with RequestId = [{requestId}]. UploadRequestType = [{uploadRequestType}]",
			requestId, uploadRequestType);
		return Response<IList<CctvUploadRequestUpdate>>.Error("Upload request updates cannot be found");
			
	}

	/// <summary>
	/// Looks up the request by id and type, with no ordering among matches. When none exists, it
	/// returns an Info response carrying a new, empty CctvUploadRequest rather than an Error, so
	/// callers must check the response status rather than test for null. Exceptions return Error
	/// with their message.
	/// </summary>
	public Response<CctvUploadRequest> GetLatestRequest(string requestId, CctvUploadRequestType uploadRequestType)
	{
		using var repo = _factory.Create("GetLatestRequest");
		
		try
		{
			var item = repo.UploadRequests
						.Include(x => x.FileList)
						.Include(x => x.UpdateList)
						.AsSplitQuery()
						.FirstOrDefault(x => x.RequestId == requestId && x.UploadType == uploadRequestType.ToString());

			return item is null 
				?Response<CctvUploadRequest>.Info(new CctvUploadRequest(), "Can't found selected request")
				:Response<CctvUploadRequest>.Success(item.ToCctvUploadRequest());
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error on CctvUploadRequestDataServices => GetLatestRequest [{message}]", ex.Message);
			return Response<CctvUploadRequest>.Error(ex.Message);
		}
	}

	/// <summary>
	/// Asynchronous form of GetLatestRequest, with the same Info result carrying an empty request
	/// when nothing matches.
	/// </summary>
	public async Task<Response<CctvUploadRequest>> GetLatestRequestAsync(string requestId,
		CctvUploadRequestType uploadRequestType)
	{
		await using var repo = _factory.Create("GetLatestRequestAsync");
		
		try
		{
			var item = await repo.UploadRequests
				.Include(x => x.FileList)
				.Include(x => x.UpdateList)
				.AsSplitQuery()
				.FirstOrDefaultAsync(x => x.RequestId == requestId && x.UploadType == uploadRequestType.ToString());

			return item is null 
				?Response<CctvUploadRequest>.Info(new CctvUploadRequest(), "Can't found selected request")
				:Response<CctvUploadRequest>.Success(item.ToCctvUploadRequest());
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error on CctvUploadRequestDataServices => GetLatestRequestAsync [{message}]", ex.Message);
			return Response<CctvUploadRequest>.Error(ex.Message);
		}
	}

	#endregion
}
