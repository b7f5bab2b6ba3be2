-- After any write, the channel named by the trigger's argument is notified; the contexts'
-- Refresh*Async methods LISTEN on these channels.
CREATE OR REPLACE FUNCTION asset.notify_changed() RETURNS trigger AS $$
BEGIN
    PERFORM pg_notify(TG_ARGV[0], TG_TABLE_NAME);
    RETURN NULL;
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE TRIGGER asset_type_changed AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON asset.asset_type
    FOR EACH STATEMENT EXECUTE FUNCTION asset.notify_changed('asset_types_changed');

CREATE OR REPLACE TRIGGER display_changed AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON asset.display
    FOR EACH STATEMENT EXECUTE FUNCTION asset.notify_changed('display_configurations_changed');

CREATE OR REPLACE TRIGGER system_configuration_changed AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON asset.system_configuration
    FOR EACH STATEMENT EXECUTE FUNCTION asset.notify_changed('system_configurations_changed');

CREATE OR REPLACE TRIGGER vehicle_changed AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON asset.vehicle
    FOR EACH STATEMENT EXECUTE FUNCTION asset.notify_changed('vehicles_changed');
