-- For every product, one row in the property table of its product type's alias per property of
-- that product type; existing rows are kept.
CREATE OR REPLACE PROCEDURE asset.populate_product_properties()
LANGUAGE plpgsql AS $$
DECLARE
    alias_name text;
BEGIN
    FOREACH alias_name IN ARRAY ARRAY['cam', 'cpu', 'dem', 'dpm', 'poe', 'sys', 'vcg'] LOOP
        EXECUTE format(
            'INSERT INTO asset.%I (vehicle_id, product_type_id, module, product_type_property_id)
             SELECT p.vehicle_id, p.product_type_id, p.module, ptp.id
             FROM asset.product p
             JOIN asset.product_type pt ON pt.id = p.product_type_id
             JOIN asset.product_type_property ptp ON ptp.product_type_id = pt.id
             WHERE lower(pt.alias) = $1
             ON CONFLICT DO NOTHING', alias_name || '_property')
        USING alias_name;
    END LOOP;
END;
$$;
