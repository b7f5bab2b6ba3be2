-- After any write, the channel named by the trigger's argument is notified; the contexts'
-- Refresh*Async methods LISTEN on these channels.
CREATE OR REPLACE FUNCTION public.notify_changed() RETURNS trigger AS $$
BEGIN
    PERFORM pg_notify(TG_ARGV[0], TG_TABLE_NAME);
    RETURN NULL;
END;
$$ LANGUAGE plpgsql;

CREATE OR REPLACE TRIGGER lexicon_map_changed AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON public.lexicon_map
    FOR EACH STATEMENT EXECUTE FUNCTION public.notify_changed('lexicon_map_changed');

CREATE OR REPLACE TRIGGER media_object_mapping_changed AFTER INSERT OR UPDATE OR DELETE OR TRUNCATE ON public.media_object_mapping
    FOR EACH STATEMENT EXECUTE FUNCTION public.notify_changed('media_object_mapping_changed');
